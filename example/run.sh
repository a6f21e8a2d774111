#!/usr/bin/env bash
# Builds the example, starts the stand-in SQL Server on a free port of 127.0.0.1, runs the example
# under Xvfb (the library creates WinForms controls) and stops the server again.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -nologo -v q
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
data=$(mktemp -d)
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$port" "$data" > "$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$data"' EXIT
for i in $(seq 50); do grep -q listening "$data/server.log" && break; sleep 0.1; done
xvfb-run -a mono example/bin/Debug/net48/Example.exe "$port" src/sql/lorvilio.sql
