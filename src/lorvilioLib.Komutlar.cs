using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using TrxControls;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;

public partial class lorvilioLib
{
    /// <summary>
    /// Empty or unparseable text gives 01.01.1900 instead of throwing. Parsing follows the current
    /// culture.
    /// </summary>
    public DateTime StrToDateTime(String Deger)
    {
        try
        {
            if (Deger == "") return Convert.ToDateTime("01.01.1900");
            
            return Convert.ToDateTime(Deger);
        }
        catch
        {
            return Convert.ToDateTime("01.01.1900");
        }
    }
    public int StrToInt(String str)
    {
        try
        {
            if (str == "") return 0;
            
            // Formatting with "##0" rounds instead of truncating: a StrToFloat result of 12.6
            // becomes 13. Any failure gives 0.
            return Convert.ToInt32(StrToFloat(str).ToString("##0"));
        }
        catch
        {
            return 0;
        }
    }
    public SqlDataAdapter CreateDataAdaptor(SqlDataAdapter daSource, String Selsql)
    {
        SqlCommand cmd = CreateCommand(Selsql, null);
        daSource.SelectCommand = cmd;
        // Only the insert command is taken from the builder.
        SqlCommandBuilder builder = new SqlCommandBuilder(daSource);
        daSource.InsertCommand = builder.GetInsertCommand();
        return daSource;
    }
    public void CeAddParams(ArrayList SqlParams, String ParameterName, Object Value)
    {
        CeLib.CeAddParams(SqlParams, ParameterName, Value);
    }
    /// <summary>
    /// Callers pass the name without "@". Returns null when no parameter matches.
    /// </summary>
    public SqlParameter GetParamValue(ArrayList SqlParams, String ParameterName)
    {
        bool bulundu = false;
        SqlParameter Param = new SqlParameter();
        foreach (SqlParameter pr in SqlParams)
        {
            if (pr.ParameterName == "@" + ParameterName)
            {
                Param = pr;
                bulundu = true;
                break;
            }
        }
        if (bulundu)
            return Param;
        else
            return null;
    }
    /// <summary>
    /// An existing parameter with the same name is updated in place, so a name never appears twice
    /// and keeps its original position.
    /// </summary>
    public void AddParams_(ArrayList SqlParams, String ParameterName, Object Value)
    {
        bool bulundu = false;
        SqlParameter Param = new SqlParameter();
        foreach (SqlParameter pr in SqlParams)
        {
            if (pr.ParameterName == "@" + ParameterName)
            {
                Param = pr;
                bulundu = true;
                break;
            }
        }
        Param.ParameterName = "@" + ParameterName;
        Param.Value = Value;
        if (!bulundu)
            SqlParams.Add(Param);
        
    }
    public void CeAddParams(ArrayList SqlParams, String ParameterName, Object Value, SqlDbType VDbType)
    {
        CeLib.CeAddParams(SqlParams, ParameterName, Value, VDbType);
    }
    /// <summary>
    /// Without a break, the last parameter with a matching name is the one updated. Contains checks
    /// by reference, so an updated parameter is not added again.
    /// </summary>
    public void AddParams_(ArrayList SqlParams, String ParameterName, Object Value, SqlDbType VDbType)
    {
        SqlParameter Param = new SqlParameter();
        foreach (SqlParameter p in SqlParams)
        {
            if (p.ParameterName == "@" + ParameterName)
                Param = p;
        }
        Param.ParameterName = "@" + ParameterName;
        Param.SqlDbType = VDbType;
        Param.Value = Value;
        if (!SqlParams.Contains(Param))
            SqlParams.Add(Param);
    }
    public void AddParameterValue(String ParameterName, object Value, ArrayList SqlParams)
    {
        // Defaults to VarChar with size 50.
        AddParameterValue(ParameterName, Value, SqlDbType.VarChar, 50, SqlParams);
    }
    public void AddParameterValue(String ParameterName, object Value, int size, ArrayList SqlParams)
    {
        AddParameterValue(ParameterName, Value, SqlDbType.VarChar, size, SqlParams);
    }
    /// <summary>
    /// Always builds a SqlCeParameter. The name is stored as given, with no "@" added.
    /// </summary>
    public void AddParameterValue(String ParameterName, object Value, SqlDbType dbType, int size, ArrayList SqlParams)
    {

        AddParameterValueCe(ParameterName, Value, dbType, size, SqlParams);
       
    }
    public void AddParameterValue_(String ParameterName, object Value, SqlDbType dbType, int size, ArrayList SqlParams)
    {
        SqlParameter Param = new SqlParameter();
        Param.ParameterName = ParameterName;
        Param.Value = Value;
        Param.Size = size;
        SqlParams.Add(Param);
    }
    public void AddParameterValueCe(String ParameterName, object Value, SqlDbType dbType, int size, ArrayList SqlParams)
    {
        SqlCeParameter Param = new SqlCeParameter();
        Param.ParameterName = ParameterName;
        Param.Value = Value;
        Param.Size = size;
        SqlParams.Add(Param);
    }
    /// <summary>
    /// If no connection becomes active, no transaction is started and HasTrans_ stays false. Later
    /// commands then run without a transaction.
    /// </summary>
    public void BeginTransaction()
    {
        if (dbGlobal == null) Connectdb();
        if (hasActiveConnection())
        {
            VTransaction = dbGlobal.BeginTransaction();
            HasTrans_ = true;
        }
    }
    public void CeBeginTransaction()
    {
        if (CeLib.CedbGlobal == null) CeConnectdb();
        if (CeLib.CeHasActiveConnection())
        {
            CeLib.CeTransaction = CeLib.CedbGlobal.BeginTransaction();
            CeLib.CeHasTrans_ = true;
        }
    }
    public void DosyaCalisiyorIseKapat(string ExeName, int VAdet)
    {
    }
    /// <summary>
    /// Does nothing unless a transaction was started, so calling it twice is harmless.
    /// </summary>
    public void CommitTransaction()
    {
        if (HasTrans_)
        {
            VTransaction.Commit();
            HasTrans_ = false;
        }
    }
    public void CeCommitTransaction()
    {
        if (CeLib.CeHasTrans_)
        {
            CeLib.CeTransaction.Commit();
            CeLib.CeHasTrans_ = false;
        }
    }
    /// <summary>
    /// Does nothing unless a transaction is open, so catch blocks can call it unconditionally.
    /// </summary>
    public void RollBackTransaction()
    {
        if (HasTrans_)
        {
            VTransaction.Rollback();
            HasTrans_ = false;
        }
    }
    public void CeRollBackTransaction()
    {
        if (CeLib.CeHasTrans_)
        {
            CeLib.CeTransaction.Rollback();
            CeLib.CeHasTrans_ = false;
        }
    }
    public SqlCommand CreateCommand(String sqlString, ArrayList SqlParams)
    {
        return CreateCommand(sqlString, CommandType.Text, SqlParams);
    }
    /// <summary>
    /// Builds a command on the shared connection and enlists it in VTransaction while HasTrans_ is
    /// set. Parameters are copied only when the SQL text contains "@". On any failure the error is
    /// logged and null is returned instead of throwing.
    /// </summary>
    private SqlCommand CreateCommand(String sqlString, CommandType commandType, ArrayList SqlParams)
    {
        String S="";
        try
        {
            if (!hasActiveConnection())
                Connectdb();
            using (SqlCommand cmd = new SqlCommand())
            {
                
                // The timeout is in seconds, so 500 allows a little over eight minutes.
                cmd.CommandTimeout = 500;
                cmd.CommandType = commandType;
                cmd.Connection = dbGlobal;
                if (HasTrans_)
                    cmd.Transaction = VTransaction;
                cmd.CommandText = sqlString;
                if (sqlString.Contains("@"))
                    if (SqlParams != null)
                    {
                        for (int i = 0; i < SqlParams.Count; i++)
                        {
                            // S records the index of each parameter reached, so the log shows
                            // which one was being copied when it failed.
                            S = S + " " + i.ToString();
                            // A Double parameter holding NaN is changed to 0 in the caller's list
                            // before it is copied.
                            if (((SqlParameter)(SqlParams[i])).DbType == System.Data.DbType.Double)
                                if (((SqlParameter)(SqlParams[i])).Value.ToString() == "NaN")
                                    ((SqlParameter)(SqlParams[i])).Value = 0;
                            SqlParameter p = (SqlParameter)(SqlParams[i]);
                            cmd.Parameters.Add(p.ParameterName, p.Value);
                        }
                    }
                   
                return cmd;
            }
        }
        catch (SqlException se)
        {
            WriteLog("CreateCommandSql : S : " + S + " Sql : " + sqlString + " " + GetSqlAcikHalde(sqlString, SqlParams) + " " + se.Message);
            return null;
        }
            catch (Exception e)
        {
            WriteLog("CreateCommand : S : " + S + GetSqlAcikHalde(sqlString, SqlParams) + " " + e.Message);
            return null;
        }
    }
    public string GetSqlAcikHalde(String sqlString, ArrayList SqlParams)
    {
        try
        {
            if (SqlParams != null)
            {
                for (int i = 0; i < SqlParams.Count; i++)
                        sqlString = sqlString.Replace(((System.Data.SqlClient.SqlParameter)(SqlParams[i])).ParameterName, ((System.Data.SqlClient.SqlParameter)(SqlParams[i])).Value.ToString());
            }
            return "GetSqlAcikHalde " + sqlString;
        }
        catch { return ""; }
    }
    public string GetSqlAcikHaldeCe(String sqlString, ArrayList SqlParams)
    {
        try
        {
            if (SqlParams != null)
            {
                for (int i = 0; i < SqlParams.Count; i++)
                    sqlString = sqlString.Replace(((SqlCeParameter)(SqlParams[i])).ParameterName, ((SqlCeParameter)(SqlParams[i])).Value.ToString());
            }
            return "GetSqlAcikHalde " + sqlString;
        }
        catch { return ""; }
    }
    public string CeRunCommand(String sqlString, ArrayList SqlParams)
    {
        return CeLib.CeRunCommand(sqlString, SqlParams);
    }
    public string RunCommand_(String sqlString, ArrayList SqlParams)
    {
        // CreateCommand returns null when it fails. The call below then fails and lands in the
        // generic catch.
        using (SqlCommand cmd = CreateCommand(sqlString, SqlParams))
        {
            try
            {
                int i = cmd.ExecuteNonQuery();
                // Returns "ok;" plus the affected row count, for example "ok;3".
                return "ok;" + i;
            }
            catch (SqlException sqlExec)
            {
                WriteLog("RunCommandSql : " + GetSqlAcikHalde(sqlString, SqlParams) + sqlExec.Message);
                // Only the message is rethrown, as a plain Exception, so callers cannot tell SQL
                // errors apart by type.
                throw new Exception(sqlExec.Message);
            }
            catch (InvalidOperationException IOE)
            {
                WriteLog("RunCommandSql IOE : " + GetSqlAcikHalde(sqlString, SqlParams) + IOE.Message);
                throw new Exception(IOE.Message);
            }

            catch (Exception Err)
            {
                WriteLog("RunCommand : " + GetSqlAcikHalde(sqlString, SqlParams) + Err.Message);
                throw new Exception(Err.Message);
            }
        }
    }
    public string CeUpdateTable(String tblname, ArrayList SqlParams, String VWhere)
    {
        return CeLib.CeUpdateTable(tblname, SqlParams, VWhere);
    }
    public string UpdateTable_(String tblname, ArrayList SqlParams, String VWhere)
    {
        String SqlString = "";
        String SqlTextParamsWithValue = "";

        try
        {
            for (int i = 0; i < SqlParams.Count; i++)
            {
                SqlTextParamsWithValue = SqlTextParamsWithValue + " " + ((SqlParameter)(SqlParams[i])).ParameterName.Replace("@", "") + " = " + ((SqlParameter)(SqlParams[i])).Value.ToString();
                
                SqlString = SqlString + ((SqlParameter)(SqlParams[i])).ParameterName.Replace("@","") + " = " + ((SqlParameter)(SqlParams[i])).ParameterName;
                if (i < SqlParams.Count - 1)
                {
                    SqlString = SqlString + ",";
                }
            }
            SqlString = "UPDATE " + tblname + " SET " + SqlString + " WHERE " + VWhere;
            return RunCommand_(SqlString, SqlParams);
        }
        catch (SqlException sqlExec)
        {
            WriteLog("UpdateTableSql : " + SqlTextParamsWithValue + "-" + sqlExec.Message);
            throw new Exception(sqlExec.Message);
        }
        catch (Exception Err)
        {
            WriteLog("UpdateTable : " + SqlTextParamsWithValue + "-" + Err.Message);
            throw new Exception(Err.Message);
        }
    }
    public string CeInsertTable(string tblname, ArrayList SqlParams)
    {
        return CeLib.CeInsertTable(tblname, SqlParams);
    }
    public void InsertTableAllRecord(string tblname, DataTable dt)
    {
        Stopwatch st = System.Diagnostics.Stopwatch.StartNew();
        Cursor.Current = Cursors.WaitCursor;
        SqlCeCommand com = new SqlCeCommand(tblname, CeLib.CedbGlobal);
        com.CommandType = CommandType.TableDirect;
        // TableDirect opens the Ce table itself, without a query. Each field is filled from dt by
        // the result set's column name, so dt needs a column for every table column.
        SqlCeResultSet rs = com.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);
        rs.Read();
        SqlCeUpdatableRecord rec;
        for (int j = 0; j < dt.Rows.Count; j++)
        {
            rec = rs.CreateRecord();
            for (int i = 0; i < rec.FieldCount; i++)
                rec.SetValue(i, dt.Rows[j][rs.ResultSetView.Columns[i]]);
            rs.Insert(rec, DbInsertOptions.KeepCurrentPosition);
            // Progress is reported on rows 0, 100, 200 and so on.
            if (j % 100 == 0)
                ProgresBarStep("stoklar" + j);
                     
        }
        Cursor.Current = Cursors.Default;
    }
    public string InsertTable_(String tblname, ArrayList SqlParams)
    {
        String SqlString1 = "";
        String SqlString2 = "";
        String SqlTextParamsWithValue = "";

        try
        {
            String SqlString;
            for (int i = 0; i < SqlParams.Count; i++)
            {
                SqlTextParamsWithValue = SqlTextParamsWithValue + " " + ((SqlParameter)(SqlParams[i])).ParameterName.Replace("@", "") + " = " + ((SqlParameter)(SqlParams[i])).Value.ToString();
                
                SqlString1 = SqlString1 + ((SqlParameter)(SqlParams[i])).ParameterName.Replace("@", "");
                SqlString2 = SqlString2 + ((SqlParameter)(SqlParams[i])).ParameterName;
                if (i < SqlParams.Count - 1)
                {
                    SqlString1 = SqlString1 + ",";
                    SqlString2 = SqlString2 + ",";
                }
            }
            SqlString1 = "(" + SqlString1 + ")";
            SqlString2 = "(" + SqlString2 + ")";

            SqlString = "INSERT INTO " + tblname + " " + SqlString1 + " VALUES " + SqlString2;

            return RunCommand_(SqlString, SqlParams);
        }
        catch (SqlException sqlExec)
        {
            WriteLog("InsertTableSql : " + SqlTextParamsWithValue + "-" + sqlExec.Message);
            throw new Exception(sqlExec.Message);
        }
        catch (Exception Err)
        {
            WriteLog("InsertTable : " + SqlTextParamsWithValue + "-" + Err.Message);
            throw new Exception(Err.Message);
        }
    }
    protected virtual bool IsFileLocked(FileInfo file)
    {
        FileStream stream = null;

        try
        {
            if (!file.Exists)
                return false;

            // FileShare.None fails with IOException if any other handle is open. A file that does
            // not exist counts as unlocked.
            stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            return true;
        }
        finally
        {
            if (stream != null)
                stream.Close();
        }
        return false;
    }
    public void WriteLog(String msj)
    {
        try
        {
            FileInfo fileCheck = new FileInfo(ProgramPath + "LogFile.ini");
            // When the log file is held open elsewhere, the message is dropped rather than waited
            // on.
            if (!IsFileLocked(fileCheck))
            {
                if (fileCheck.Exists)
                    if (fileCheck.Length > 10000000)
                    {
                        fileCheck.Delete();
                        fileCheck = new FileInfo(ProgramPath + "LogFile.ini");
                    }
                FileStream fs = new FileStream(ProgramPath + "LogFile.ini", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                WriteIniFile = new StreamWriter(fs);
                WriteIniFile.AutoFlush = true;
                if (dbGlobal == null)
                    WriteIniFile.WriteLine(System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss ") + msj);
                else
                    WriteIniFile.WriteLine(System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " CS:" + dbGlobal.State.ToString() + " " + msj);
            }
            
        }
        catch (Exception err)
        {
            if (WriteIniFile != null)
                WriteIniFile.Close();
        }
        finally
        {
            if (WriteIniFile != null)
                WriteIniFile.Close();
        }
    }
    public bool CeTabloVarmi(String TableName)
    {
        return CeLib.CeTabloVarmi(TableName);
    }
    public bool EntegrasyonGetServerInfo(EntegrasyonParamInfo ParamInfo)
    {
        try
        {
            CeClosedb();
            CeLib.LoadTables();

            if (ParamInfo.ShowProgress)
            {
                // A disposed splash form is recreated before it is shown again.
                if (FRMProgress.IsDisposed)
                    FRMProgress = new trxSplash();
                FRMProgress.Parent = ParamInfo.prnt;
                FRMProgress.BringToFront();
                ScaleControl(FRMProgress);
                FRMProgress.ShowMe();
                SetProgresBar(0, CeLib.CeTableList.Count - 7);
            }

            CeClosedb();
            bool basarili = CeLib.CeTabloGuncelle(ParamInfo.VStokBakiye, ParamInfo.VCariBakiye, ParamInfo.VStokHareket, ParamInfo.VCariHareket, ParamInfo.hz, ParamInfo.VDepoBakiye, ParamInfo.VGenelTanimlar, ParamInfo.VKabulOlmamisTransfer);
            SetHiderBar(ParamInfo.IslemSon);
            FRMProgress.Hide();
            return basarili;
        }
        catch (Exception err)
        {
            // The message box is skipped for threaded runs. Any failure just returns false.
            if (!ParamInfo.RunThread) MsgUyar("Hata : " + err.Message);
            FRMProgress.Hide();

            return false;
        }
    }
    public void SendLabelPrintHistory(String VTableName)
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName);
            for (int j = 0; j < panelBaslikDosya.Rows.Count; j++)
            {
                // Each row is committed in its own server transaction. Rows committed before a
                // failure stay on the server, while the local table keeps every row.
                BeginTransaction();
                SqlParams.Clear();
                for (int i = 0; i < panelBaslikDosya.Columns.Count; i++)
                    if (panelBaslikDosya.Rows[j][panelBaslikDosya.Columns[i].ColumnName].ToString() != "")
                        if (VTableName == "LABELPRINTHISTORY" && panelBaslikDosya.Columns[i].ColumnName == "ID")
                        { }
                        else
                        AddParams_(SqlParams, panelBaslikDosya.Columns[i].ColumnName, panelBaslikDosya.Rows[j][panelBaslikDosya.Columns[i].ColumnName]);

                // AddParams_ replaces a RECEIPTID already taken from the row, so the value from
                // GetTableMaxValue_ always wins.
                AddParams_(SqlParams, "RECEIPTID", GetTableMaxValue_(VTableName, "RECEIPTID"));

                InsertTable_(VTableName, SqlParams);
                CommitTransaction();

            }
            // The local table is emptied only after every row has been sent without an exception.
            CeBeginTransaction();
            CeLib.CeRunCommand("DELETE " + VTableName, null);
            CeCommitTransaction();
        }
        catch (SqlException sqlExec)
        {
            RollBackTransaction(); CeRollBackTransaction();
            MsgUyar("Hata Sql : " + sqlExec.Message);
        }
        catch (Exception Err)
        {
            RollBackTransaction(); CeRollBackTransaction();
            MsgUyar("Hata : " + Err.Message);
        }
    }
    public String GetDepotName(int VDepotId)
    {
        // Rows[0] throws when no depot matches the id.
        dsTemp = CeGetDataTable("SELECT DEPOTNAME FROM DEPOT WHERE " + CompanyWhere() + " AND DEPOTID = " + VDepotId );
        return dsTemp.Rows[0]["DEPOTNAME"].ToString();
    }
    /// <summary>
    /// Doubles single quotes so the value can sit inside a '...' SQL literal. Null is returned
    /// unchanged.
    /// </summary>
    private static string TirnakKacir(string Deger)
    {
        if (Deger == null) return Deger;
        return Deger.Replace("'", "''");
    }
    public bool GetKayitVarmi(String TableName, String Kolon, String Deger)
    {
        // Kolon and TableName are inserted as given. Only Deger is quote-escaped.
        dsTemp = CeGetDataTable("SELECT " + Kolon + " FROM " + TableName + "  WHERE " + CompanyWhere() + " AND  " + Kolon + "='" + TirnakKacir(Deger) + "'");
        if (dsTemp.Rows.Count > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public void StokLotlariSilinsin(DataTable dtSecilenLotlar, int VStockId)
    {
        for (int i = 0; i < dtSecilenLotlar.Rows.Count; i++)
            if (StrToInt(dtSecilenLotlar.Rows[i]["STOCKID"].ToString()) == VStockId)
            {
                // Delete plus AcceptChanges removes the row from the collection and shifts later
                // rows down. The i-- makes the loop recheck the same index.
                dtSecilenLotlar.Rows[i].Delete();
                i--;
                dtSecilenLotlar.AcceptChanges();
            }
        
    }
    public DataTable GetStockForStockId(String StockId, string DepotID)
    {
        if (DepotID != "") DepotID = " AND C.DEPOTID = " + DepotID;
        // Returns null when the id parses to 0, including empty or non-numeric text.
        if (StrToInt(StockId) == 0) return null;
        dsTemp = CeGetDataTable("SELECT A.STOCKID, A.UNITID, A.STOCKNO, A.STOCKNAME, C.BAKIYE AS QREM, B.QUANTITY,B.BARCODETYPE, A.FOLLOWLOT, A.VATSALES, A.VATPURCHASE, B.BARCODE " +
                            " FROM STOCK A, STOCKBARCODES B LEFT OUTER JOIN STOCKDEPOTREM C ON B.COMPANYID = C.COMPANYID AND B.STOCKID = C.STOCKID "  + DepotID +
                            " WHERE A.COMPANYID = B.COMPANYID AND A.STOCKID = B.STOCKID AND B.COMPANYID = " + Companyid +
                            " AND B.STOCKID = " + StockId.ToString());

        return dsTemp;
    }
    public DataTable GetStockData(String VBarkod, string DepotID )
    {
        // The depot filter is appended to the LEFT JOIN's ON clause, not to WHERE. A stock with no
        // balance row in that depot is still returned, with a null QREM.
        if (DepotID != "") DepotID = " AND C.DEPOTID = " + DepotID;
        if (VBarkod == "") return null;

        dsTemp = CeGetDataTable("SELECT A.STOCKID, A.UNITID, A.STOCKNO, A.STOCKNAME, C.BAKIYE AS QREM,B.QUANTITY, B.BARCODETYPE, A.FOLLOWLOT, A.VATSALES, A.VATPURCHASE, B.BARCODE " +
        " FROM STOCK A, STOCKBARCODES B LEFT OUTER JOIN STOCKDEPOTREM C ON B.COMPANYID = C.COMPANYID AND B.STOCKID = C.STOCKID " + DepotID +
        " WHERE A.COMPANYID = B.COMPANYID AND A.STOCKID = B.STOCKID AND B.COMPANYID = " + Companyid + " AND B.BARCODE = '" + TirnakKacir(VBarkod) + "' ");

        if (dsTemp == null) return null;

        // Lookup order: exact barcode, then a 7-character prefix, then stock number, then lot id
        // on the server. Each step runs only while no rows have been found.
        if (dsTemp.Rows.Count == 0)
            if (VBarkod.Length > 6)
                if (MikBarBas.IndexOf(VBarkod.Substring(0, 2)) != -1)
                {
                    VBarkod = VBarkod.Substring(0, 7);
            dsTemp = CeGetDataTable("SELECT A.STOCKID, A.UNITID, A.STOCKNO, A.STOCKNAME, C.BAKIYE AS QREM,B.QUANTITY, B.BARCODETYPE, A.FOLLOWLOT, A.VATSALES, A.VATPURCHASE, B.BARCODE " +
        " FROM STOCK A, STOCKBARCODES B LEFT OUTER JOIN STOCKDEPOTREM C ON B.COMPANYID = C.COMPANYID AND B.STOCKID = C.STOCKID " + DepotID +
        " WHERE A.COMPANYID = B.COMPANYID AND A.STOCKID = B.STOCKID AND A.COMPANYID = " + Companyid + " AND B.BARCODE = '" + TirnakKacir(VBarkod) + "' ");
                }



        if (dsTemp.Rows.Count == 0)
        {
            // The stock-number fallback returns QUANTITY 0, BARCODETYPE 0 and an empty BARCODE,
            // since no barcode row is involved.
            dsTemp = CeGetDataTable("SELECT A.STOCKID, A.UNITID, A.STOCKNO, A.STOCKNAME, C.BAKIYE AS QREM,0 QUANTITY,0 BARCODETYPE, A.FOLLOWLOT, A.VATSALES, A.VATPURCHASE, '' BARCODE " +
           " FROM STOCK A LEFT OUTER JOIN STOCKDEPOTREM C ON A.COMPANYID = C.COMPANYID AND A.STOCKID = C.STOCKID " + DepotID +
           " WHERE A.COMPANYID = " + Companyid + " AND A.STOCKNO = '" + TirnakKacir(VBarkod) + "' ");
        }

        if (dsTemp == null) return null;

        // Lot lookup goes to the server through GetDataTable_, not the local Ce store. It runs
        // only when LotluIslem is set and a server connection is available.
        if (dsTemp.Rows.Count == 0)
            if (LotluIslem)
                if (ServerBaglantisiVar())
                {
                    dsTemp = GetDataTable_("SELECT A.STOCKID, A.UNITID, A.STOCKNO, A.STOCKNAME, A.QREM,B.QUANTITY, 0 BARCODETYPE, A.FOLLOWLOT, A.VATSALES, A.VATPURCHASE, '' BARCODE "
                            + " FROM STOCK A, STOCKLOTS B  "
                            + " WHERE A.COMPANYID = B.COMPANYID  "
                            + " AND A.STOCKID = B.STOCKID "
                            + " AND A.COMPANYID = " + Companyid + " AND B.STOCKLOTSID = '" + TirnakKacir(VBarkod) + "'");
                }
                        
       return dsTemp;
    }
    /// <summary>
    /// Uses false for the final argument of the full overload.
    /// </summary>
    private void InsertDetayDosya(DataRow drBaslik, String VDetayTableName, int PanelDosyaBaslikRef, int VRoot, int VRootId, String Keyfield)
    {
        InsertDetayDosya(drBaslik, VDetayTableName, PanelDosyaBaslikRef, VRoot, VRootId, Keyfield, false);
    }
}
