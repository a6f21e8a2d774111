/*
 * Keeps a local SQL Server Compact database in step with a server database and posts account and
 * stock movements into it. LoadTables registers table descriptors in CeTableList. CeTabloGuncelle
 * compares server table modify dates with the local CESYSTABLES bookkeeping table and rebuilds
 * changed local schemas through CeCreateTable, AddColumn and CeCreateIndex. It then fills each
 * table through GetServerRecord, by remote data access pull, bulk copy or row-by-row update and
 * insert. Every local command is built by CeCreateCommand on the shared CedbGlobal connection.
 * CariHareketOlustur and StokHareketOlustur turn receipt rows into ACTTRANS and STOCKTRANS rows
 * and add them to the balances in ACT, STOCK and STOCKDEPOTREM.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Web;
using System.IO;
using System.Data;
using System.Net.Sockets;
using System.Drawing.Imaging;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Xml.Serialization;
using ErikEJ.SqlCe;
using System.Web.Services.Protocols;

/// <summary>
/// Each instance holds one local connection, one optional transaction and the scratch tables below,
/// and every method works through them. Two operations running interleaved on one instance
/// overwrite each other's dsTemp results. Server access, configuration, logging, progress display
/// and value conversion all go through SrvLib.
/// </summary>
class lorvilioLibCe
{
    /// <summary>
    /// Nothing in this class assigns it, so the owner must set it before the first call; with null
    /// here the first helper call raises a NullReferenceException.
    /// </summary>
    public lorvilioLib SrvLib;
    /// <summary>
    /// Scratch result reused by GetYetkisiVar, RdaPull, GetServerRecord, CariHareketOlustur,
    /// StokHareketOlustur and UpdateAct. Each of those calls replaces it, so a value needed later
    /// must be read out before another of these methods runs.
    /// </summary>
    private DataTable dsTemp;
    /// <summary>
    /// Cached copy of CESYSTABLES (NAME, MODIFY_DATE, LAST_REFRESH_DATE). GetLastRefreshDate loads
    /// it only when it is null, and CeTabloGuncelle reloads it at its start and again before the
    /// general definitions. LAST_REFRESH_DATE stamps written after a load are therefore not seen by
    /// GetLastRefreshDate until the next reload.
    /// </summary>
    private DataTable dtPanelTabloChangeList;

    /// <summary>
    /// The single local connection used by every command that CeCreateCommand builds. CeConnectdb
    /// sets its connection string and opens it; RdaPull closes it before pulling.
    /// </summary>
    public SqlCeConnection CedbGlobal = new SqlCeConnection();
    /// <summary>
    /// Created on the first RdaPull and kept for later calls. Its InternetUrl (the ISSURL value in
    /// SYSTEM.XML) and its LocalConnectionString are set only at that moment.
    /// </summary>
    private SqlCeRemoteDataAccess rda = null;
    lorvilioLib.RootList RL = new lorvilioLib.RootList();

    /// <summary>
    /// CeCreateCommand attaches this transaction only while CeHasTrans_ is true. Nothing in this
    /// class starts, commits or clears either of them, so whoever sets the flag must also supply a
    /// live transaction on CedbGlobal and reset both afterwards.
    /// </summary>
    public SqlCeTransaction CeTransaction = null;
    public bool CeHasTrans_ = false;

    /// <summary>
    /// Each entry is a String[] whose element 0 is the local table name and whose other elements
    /// are the columns to copy; a one-element entry means every column of the server table.
    /// LoadTables appends without clearing, so a second call adds every entry again. Lookups in
    /// CeTabloGuncelle take the first entry whose name matches.
    /// </summary>
    public ArrayList CeTableList = new ArrayList();
    //UPSYSPARAM
    private String[] tblUPSYSPARAM = new String[8] { "UPSYSPARAM", "COMPANYID", "CPERIODID", "PARAMNAME", "PARAMVALUE", "UPSYSPARAMID", "EDITDATE", "GROUPID" };
    //EMPLOYEE
    private String[] tblEMPLOYEE = new String[8] { "EMPLOYEE", "COMPANYID", "USERID", "EMPLOYEENO", "EMPLOYEENAME", "PASS", "EMPLOYEEID", "SALESEMPLOYEE" };
    //EMPLOYEEPICTURE
    private String[] tblEMPLOYEEPICTURE = new String[5] { "EMPLOYEEPICTURE", "COMPANYID", "EMPLOYEEID", "ITEMNO", "EMPLOYEEPICTURE" };
    //EMPLOYEELOGINOUT
    private String[] tblEMPLOYEELOGINOUT = new String[1] { "EMPLOYEELOGINOUT" };
    //ELTERMINALI
    private String[] tblELTERMINALI = new String[1] { "ELTERMINALI" };
    //SUBEUSERS
    private String[] tblSUBEUSERS = new String[5] { "SUBEUSERS", "COMPANYID", "SUBEID", "USERID", "ITEMNO" };
    //SUBE
    private String[] tblSUBE = new String[12] { "SUBE", "COMPANYID", "SUBEID", "SUBENO", "SUBEADI", "EAN8LABELNO", "EAN13LABELNO", "DIGERLABELNO", "STOCKPRICETYPEID", "DEPOTID", "CASHID", "ACTID" };
    //LABELPRINTHISTORY
    private String[] tblLABELPRINTHISTORY = new String[1] { "LABELPRINTHISTORY" };
    //STOCK
    private String[] tblSTOCK = new String[29] { "STOCK", "COMPANYID", "STOCKID", "STOCKTYPE", "STOCKNO", "STOCKNAME", "GROUPCODE", "STOCKPRICETYPEID", "PSTOCKPRICETYPEID", "POSDEPARTMAN",
                                                           "VATSALES", "QREM", "UNITNAME", "UNITID", "DEPOTID", "STATUS", "CURRCODE", "VATPURCHASE", "FOLLOWLOT", "SPECCODE1",
                                                           "SPECCODE2", "SPECCODE10", "SPECCODE9", "QENTRY", "QEXIT", "STOCKMINPRICE", "MATRIXSTOCKID", "PARENTID", "EDITDATE" };
    //STOCKPRICELOG
    private String[] tblSTOCKPRICELOG = new String[6] { "STOCKPRICELOG", "COMPANYID", "STOCKID", "STOCKPRICETYPEID", "ITEMNO", "PRICE" };
    //STOCKLOTSTRANS
    private String[] tblSTOCKLOTSTRANS = new String[1] { "STOCKLOTSTRANS" };
    //COMPORT
    private String[] tblCOMPORTLIST = new String[3] { "COMPORTLIST", "COMPORT", "SUBEID" };
    //LABELPRINT
    private String[] tblLABELPRINT = new String[1] { "LABELPRINT" };
    //STOCKBARCODES
    private String[] tblSTOCKBARCODES = new String[8] { "STOCKBARCODES", "COMPANYID", "STOCKID", "BARCODETYPE", "BARCODE", "UNITID", "QUANTITY", "ITEMNO" };
    //STOCKPRICE
    private String[] tblSTOCKPRICE = new String[6] { "STOCKPRICE", "COMPANYID", "STOCKID", "STOCKPRICETYPEID", "PRICE", "GRADEID" };
    //STOCKPICTURE
    private String[] tblSTOCKPICTURE = new String[5] { "STOCKPICTURE", "COMPANYID", "STOCKID", "ITEMNO", "STOCKPICTURE" };
    //ACT
    public String[] tblACT = new String[45] { "ACT", "COMPANYID", "ACTID", "ACTNO", "ACTNAME", "ACTNAME2", "DEBIT", "CREDIT", "REMTOTAL", "REMTYPE", "REMTYPENAME", "SALESDISCRATE","INVOICEDISCRATE2", "GROUPCODE",
                                                      "INVOICEITEMDISCRATE1", "INVOICEITEMDISCRATE2", "INVOICEITEMDISCRATE3", "STOCKPRICETYPEID", "PSTOCKPRICETYPEID", "PAYMENTDAY", "TAXOFFICE", "TAXNO", "ADDRESS1", "ADDRESS2",
                                                      "ADDRESS3", "CITY", "TOWN", "PHONE1", "PHONE2", "GSM", "EMAIL", "SPECCODE1", "SPECCODE2", "SPECCODE3", "SPECCODE4", "DEBITRISK","WEBPASS",
                                                      "CONTACTNAME", "NOTEID", "CURRCODE", "ACTTYPE", "STATUS", "DESCRIPTION", "DAILYLIMIT", "EFATURA" };
    //EXPREV
    private String[] tblEXPREV = new String[9] { "EXPREV", "COMPANYID", "EXPREVID", "EXPREVNO", "EXPREVNAME", "EXPREVTYPE", "STATUS", "EDITDATE", "GROUPCODE" };
    //EXPREVRECEIPT
    private String[] tblEXPREVRECEIPT = new String[1] { "EXPREVRECEIPT" };
    //EXPREVRECEIPTITEM
    private String[] tblEXPREVRECEIPTITEM = new String[1] { "EXPREVRECEIPTITEM" };
    //PUANPROMOSYONTRANS
    private String[] tblPUANPROMOSYONTRANS = new String[1] { "PUANPROMOSYONTRANS" };
    //INVOICE
    private String[] tblINVOICE = new String[1] { "INVOICE" };
    //INVOICEITEM
    private String[] tblINVOICEITEM = new String[1] { "INVOICEITEM" };
    //PAYMENTBANK
    private String[] tblINVOICEPAYMENTBANK = new String[1] { "INVOICEPAYMENTBANK" };
    //DELIVERY
    private String[] tblDELIVERY = new String[1] { "DELIVERY" };
    //DELIVERYITEM
    private String[] tblDELIVERYITEM = new String[1] { "DELIVERYITEM" };
    //STOCKRECEIPT
    private String[] tblSTOCKRECEIPT = new String[1] { "STOCKRECEIPT" };
    //STOCKRECEIPTITEM
    private String[] tblSTOCKRECEIPTITEM = new String[1] { "STOCKRECEIPTITEM" };    
    //ORDERS
    private String[] tblORDERS = new String[1] { "ORDERS" };
    //ORDERSITEM
    private String[] tblORDERSITEM = new String[1] { "ORDERSITEM" };
    //DOCUMENTTYPE
    private String[] tblDOCUMENTTYPE = new String[14] { "DOCUMENTTYPE", "COMPANYID", "ROOT", "DOCUMENTTYPEID", "DOCUMENTTYPE", "DESCRIPTION", "SUBEID", "DEPOTID", "VATINOUT",
                                                          "STOCKPRICETYPE", "RECEIPTNO", "DEPOTIDENTRY", "CASHID", "CURRCASHID" };
    //DOCUMENTTYPEACCESS
    private String[] tblDOCUMENTTYPEACCESS = new String[1] { "DOCUMENTTYPEACCESS" };
    //USERDEFAULT
    private String[] tblUSERDEFAULT = new String[1] { "USERDEFAULT" };
    //DEPOT
    private String[] tblDEPOT = new String[5] { "DEPOT", "COMPANYID", "DEPOTID", "DEPOTNO", "DEPOTNAME" };
    //AUTACCESS
    private String[] tblAUTACCESS = new String[5] { "AUTACCESS", "COMPANYID", "USERID", "FORMID", "BUTTONID" };
    //AUTUSERS
    private String[] tblAUTUSERS = new String[3] { "AUTUSERS", "USERID", "ADMIN" };
    //STOCKUNIT
    private String[] tblSTOCKUNIT = new String[4] { "STOCKUNIT", "COMPANYID", "UNITID", "UNITNAME" };
    //STOCKUNITS
    private String[] tblSTOCKUNITS = new String[7] { "STOCKUNITS", "COMPANYID", "STOCKID", "UNITID", "UNITMULT", "UNITDIV", "ITEMNO" };
    //GROUPCODEDISCOUNT
    private String[] tblGROUPCODEDISCOUNT = new String[1] { "GROUPCODEDISCOUNT" };
    //ACTSTOCKCONT
    private String[] tblACTSTOCKCONT = new String[16] { "ACTSTOCKCONT", "COMPANYID", "STOCKID", "ACTID", "GRADEID", "STOCKPRICETYPEID", "PRICE", "CURRCODE",
                                                          "DISCOUNT1", "DISCOUNT2", "DISCOUNT3", "DISCOUNT4", "DISCOUNT5", "DISCOUNT6", "CONTSTARTDATE", "CONTFINISHDATE" };
    //ACTTRANS
    private String[] tblACTTRANS = new String[14] { "ACTTRANS", "COMPANYID", "CPERIODID", "ACTID", "TRANSDATE", "ITEMNO", "DESCRIPTION", "ROOT", "ROOTID",
                                                          "ROOTRECEIPTNO", "ROOTRECEIPTITEMNO", "DEBIT", "CREDIT", "TRANSCODE" };
    //STOCKTRANS
    private String[] tblSTOCKTRANS = new String[18] { "STOCKTRANS", "COMPANYID", "CPERIODID", "STOCKID", "DEPOTID", "TRANSDATE", "ITEMNO", "DESCRIPTION", "ROOT", "ROOTID",
                                                           "ROOTRECEIPTNO", "ROOTRECEIPTITEMNO", "QENTRY", "QEXIT", "PRICE", "TOTAL", "TRANSCODE", "ACTID" };
    //TRANSROOT
    private String[] tblTRANSROOT = new String[4] { "TRANSROOT", "ROOT", "DESCRIPTION", "MASTERTABLE" };
    //ACTSTOCKCONTGP
    private String[] tblACTSTOCKCONTGP = new String[1] { "ACTSTOCKCONTGP" };
    //STOCKCOUNT
    private String[] tblSTOCKCOUNT = new String[8] { "STOCKCOUNT", "COMPANYID", "STOCKCOUNTID", "TRANSDATE", "DESCRIPTION", "APPROVE", "DEPOTID", "DESCRIPTION" };
    //STOCKCOUNTITEM
    private String[] tblSTOCKCOUNTITEM = new String[9] { "STOCKCOUNTITEM", "COMPANYID", "STOCKCOUNTID", "STOCKID", "BARCODE", "STOCKNAME", "DEPOTID", "QUANTITYCOUNT", "ITEMNO" };
    //STOCKTRANSREC
    private String[] tblSTOCKTRANSREC = new String[1] { "STOCKTRANSREC" };
    //STOCKTRANSRECITEM
    private String[] tblSTOCKTRANSRECITEM = new String[1] { "STOCKTRANSRECITEM" };
    //STOCKREQ
    private String[] tblSTOCKREQ = new String[1] { "STOCKREQ" };
    //STOCKREQITEM
    private String[] tblSTOCKREQITEM = new String[1] { "STOCKREQITEM" };
    //STOCKDEPARTMAN
    private String[] tblSTOCKDEPARTMAN = new String[1] { "STOCKDEPARTMAN" };
    //STOCKPRICETYPE
    private String[] tblSTOCKPRICETYPE = new String[1] { "STOCKPRICETYPE" };
    //GLBCURRTRANS
    private String[] tblGLBCURRTRANS = new String[1] { "GLBCURRTRANS" };
    //POSDOVIZKASA
    private String[] tblPOSDOVIZKASA = new String[1] { "POSDOVIZKASA" };
    //GLBCURR
    private String[] tblGLBCURR = new String[1] { "GLBCURR" };
    //COMPANY
    private String[] tblCOMPANY = new String[9] { "COMPANY", "CURRCODE", "COMPANYID", "COMPANYNO", "COMPANYNAME", "COMPANYTYPE", "PARENTID", "COMPANYLOGO", "TAXNO" };
    //CASH
    private String[] tblCASH = new String[6] { "CASH", "COMPANYID", "CASHID", "CASHNO", "CASHNAME", "CASHTYPE" };
    //ACTRECEIPT
    private String[] tblACTRECEIPT = new String[1] { "ACTRECEIPT" };
    //ACTRECEIPTITEM
    private String[] tblACTRECEIPTITEM = new String[1] { "ACTRECEIPTITEM" };
    //PUBLICRECEIPT
    private String[] tblPUBLICRECEIPT = new String[1] { "PUBLICRECEIPT" };
    //PUBLICRECEIPTITEM
    private String[] tblPUBLICRECEIPTITEM = new String[1] { "PUBLICRECEIPTITEM" };
    //BANK
    private String[] tblBANK = new String[7] { "BANK", "COMPANYID", "BANKID", "BANKNO", "BANKNAME", "CURRCODE", "BILLTYPE" };
    //BANKPOSINFO
    private String[] tblBANKPOSINFO = new String[5] { "BANKPOSINFO", "COMPANYID", "BANKID", "MONTH", "DESCRIPTION" };
    //BANKRECEIPT
    private String[] tblBANKRECEIPT = new String[1] { "BANKRECEIPT" };
    //BANKRECEIPTITEM
    private String[] tblBANKRECEIPTITEM = new String[1] { "BANKRECEIPTITEM" };
    //CSRECEIPT
    private String[] tblCSRECEIPT = new String[1] { "CSRECEIPT" };
    //CSRECEIPTITEM
    private String[] tblCSRECEIPTITEM = new String[1] { "CSRECEIPTITEM" };
    //STOCKDEPOTREM
    private String[] tblSTOCKDEPOTREM = new String[1] { "STOCKDEPOTREM" };
    //PROJECT
    private String[] tblPROJECTS = new String[4] { "PROJECT", "PROJECTID", "PROJECTNAME", "PROJECTNO" };
    //GLBSPECDEF
    private String[] tblGLBSPECDEF = new String[7] { "GLBSPECDEF", "COMPANYID", "ITEMNO", "CODE", "DESCRIPTION", "ROOT", "ROOTFIELD" };
    //ACTVISIT
    private String[] tblACTVISIT = new String[1] { "ACTVISIT" };
    //ACTEVENTS
    private String[] tblACTEVENTS = new String[8] { "ACTEVENTS", "ACTID", "COMPANYID", "ACTEVENTSID", "TRANSDATE", "EVENTDATE", "EVENT", "EMPLOYEEID" };
    //NOTES
    private String[] tblNOTES = new String[1] { "NOTES" };
    //GLBADDRESS
    private String[] tblGLBADDRESS = new String[14] { "GLBADDRESS", "COMPANYID", "CARDID", "GLBADDRESSID", "GLBADDRESSNAME", "ADDRESS1", "ADDRESS2", "ADDRESS3", "CITY",
                                                          "TOWN", "PHONE1", "PHONE2", "GSM", "CONTACTNAME" };
    //MASTERQUERYITEM
    private String[] tblMASTERQUERYITEM = new String[1] { "MASTERQUERYITEM" };
    //MASTERQUERY
    private String[] tblMASTERQUERY = new String[1] { "MASTERQUERY" };
    //ACTSTOCKPRICE
    private String[] tblACTSTOCKPRICE = new String[1] { "ACTSTOCKPRICE" };
    //ACTSTOCKPRICEITEM
    private String[] tblACTSTOCKPRICEITEM = new String[1] { "ACTSTOCKPRICEITEM" };    
    //SUBECARDS
    private String[] tblSUBECARDS = new String[5] { "SUBECARDS", "COMPANYID", "ROOT", "CARDID", "SUBEID" };
    //CASHRECEIPT
    private String[] tblCASHRECEIPT = new String[1] { "CASHRECEIPT" };
    //CASHRECEIPTITEM
    private String[] tblCASHRECEIPTITEM = new String[1] { "CASHRECEIPTITEM" };
    //IMPORTDATA
    private String[] tblIMPORTDATA = new String[1] { "IMPORTDATA" };

    /// <summary>
    /// Registers every table descriptor in CeTableList and makes sure CESYSTABLES exists. The order
    /// of the Add calls only sets the order of names in the IN list that CeTabloGuncelle sends to
    /// the server. The schema pass follows the server result, and the data pass follows its own
    /// fixed order.
    /// </summary>
    public void LoadTables()
    {
        CeTableList.Add(tblCOMPANY);
        CeTableList.Add(tblCSRECEIPT);
        CeTableList.Add(tblCSRECEIPTITEM);
        CeTableList.Add(tblBANKRECEIPTITEM);
        CeTableList.Add(tblBANKRECEIPT);
        CeTableList.Add(tblBANK);

        CeTableList.Add(tblACTTRANS);
        CeTableList.Add(tblSTOCKTRANS);
        CeTableList.Add(tblTRANSROOT);
        CeTableList.Add(tblACTRECEIPTITEM);
        CeTableList.Add(tblACTRECEIPT);
        CeTableList.Add(tblPUBLICRECEIPTITEM);
        CeTableList.Add(tblPUBLICRECEIPT);
        CeTableList.Add(tblCASH);
        CeTableList.Add(tblUPSYSPARAM);
        CeTableList.Add(tblEMPLOYEE);
        CeTableList.Add(tblELTERMINALI);
        CeTableList.Add(tblSUBEUSERS);
        CeTableList.Add(tblSUBE);
        CeTableList.Add(tblLABELPRINTHISTORY);
        CeTableList.Add(tblSTOCK);
        CeTableList.Add(tblSTOCKLOTSTRANS);
        CeTableList.Add(tblCOMPORTLIST);
        CeTableList.Add(tblLABELPRINT);
        CeTableList.Add(tblSTOCKBARCODES);
        CeTableList.Add(tblSTOCKPRICE);
        CeTableList.Add(tblSTOCKPICTURE);
        CeTableList.Add(tblACT);
        CeTableList.Add(tblEXPREV);
        CeTableList.Add(tblEXPREVRECEIPT);
        CeTableList.Add(tblEXPREVRECEIPTITEM);
        CeTableList.Add(tblPUANPROMOSYONTRANS); 
        CeTableList.Add(tblINVOICE); 
        CeTableList.Add(tblINVOICEITEM);
        CeTableList.Add(tblINVOICEPAYMENTBANK);
        CeTableList.Add(tblSTOCKRECEIPT);
        CeTableList.Add(tblSTOCKRECEIPTITEM);
        CeTableList.Add(tblDELIVERY);
        CeTableList.Add(tblDELIVERYITEM);
        CeTableList.Add(tblORDERS);
        CeTableList.Add(tblORDERSITEM);
        CeTableList.Add(tblDOCUMENTTYPE);
        CeTableList.Add(tblUSERDEFAULT);                
        CeTableList.Add(tblDEPOT);                
        CeTableList.Add(tblAUTACCESS);
        CeTableList.Add(tblAUTUSERS);
        CeTableList.Add(tblSTOCKUNIT);
        CeTableList.Add(tblSTOCKUNITS);
        CeTableList.Add(tblGROUPCODEDISCOUNT);
        CeTableList.Add(tblACTSTOCKCONT);
        CeTableList.Add(tblACTSTOCKCONTGP);
        CeTableList.Add(tblSTOCKCOUNT);
        CeTableList.Add(tblSTOCKCOUNTITEM);
        CeTableList.Add(tblSTOCKTRANSREC);
        CeTableList.Add(tblSTOCKTRANSRECITEM);
        CeTableList.Add(tblSTOCKDEPARTMAN);
        CeTableList.Add(tblSTOCKPRICETYPE);
        CeTableList.Add(tblGLBCURRTRANS);
        CeTableList.Add(tblPOSDOVIZKASA);
        CeTableList.Add(tblGLBCURR);
        CeTableList.Add(tblPROJECTS);
        CeTableList.Add(tblEMPLOYEEPICTURE);
        CeTableList.Add(tblEMPLOYEELOGINOUT);
        CeTableList.Add(tblGLBSPECDEF);
        CeTableList.Add(tblACTVISIT);
        CeTableList.Add(tblACTEVENTS);
        CeTableList.Add(tblSTOCKREQ);
        CeTableList.Add(tblSTOCKREQITEM);
        CeTableList.Add(tblNOTES);
        CeTableList.Add(tblGLBADDRESS);
        CeTableList.Add(tblDOCUMENTTYPEACCESS);
        CeTableList.Add(tblBANKPOSINFO);
        CeTableList.Add(tblMASTERQUERYITEM);
        CeTableList.Add(tblMASTERQUERY);
        CeTableList.Add(tblSTOCKPRICELOG);
        CeTableList.Add(tblACTSTOCKPRICE);
        CeTableList.Add(tblACTSTOCKPRICEITEM);
        CeTableList.Add(tblSUBECARDS);
    
        CeTableList.Add(tblCASHRECEIPT);
        CeTableList.Add(tblCASHRECEIPTITEM);
        CeTableList.Add(tblIMPORTDATA);        

        // CESYSTABLES must exist before CeTabloGuncelle or GetLastRefreshDate run. It keeps one
        // row per table with the server MODIFY_DATE last seen and the LAST_REFRESH_DATE of the
        // last pull. CeTabloVarmi gives false when its query fails, so a failed check leads to a
        // CREATE, which CeRunCommand turns into an exception if the table is in fact there.
        if(!CeTabloVarmi("CESYSTABLES"))
            CeRunCommand("CREATE TABLE CESYSTABLES (NAME NVARCHAR(100), MODIFY_DATE DATETIME, LAST_REFRESH_DATE DATETIME)", null);
        
        // Added after the CESYSTABLES check. CeTabloGuncelle also unions in STOCKDEPOTREM's row
        // from sysobjects, using its creation date in place of MODIFY_DATE.
        CeTableList.Add(tblSTOCKDEPOTREM);    
    }

    /// <summary>
    /// Gives true only for an open connection. Any other state, and a null field, sends CeConnectdb
    /// down its full open path.
    /// </summary>
    public bool CeHasActiveConnection()
    {
        if (CedbGlobal != null)
            if (CedbGlobal.State == ConnectionState.Open)
                return true;
        return false;
    }

    /// <summary>
    /// Looks up AUTACCESS rows for the current company and user on form 105 with the given button
    /// id, and returns true when none exist. A matching row gives false and, with ShowMesaj, also
    /// shows SrvLib's warning dialog. Any exception is logged and gives true as well. The query
    /// goes through SrvLib.CeGetDataTableForParams and overwrites dsTemp.
    /// </summary>
    public bool GetYetkisiVar(int TagNo, bool ShowMesaj)
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
            CeAddParams(SqlParams, "USERID", SrvLib.UserId);
            CeAddParams(SqlParams, "BUTTONID", TagNo);
            dsTemp = SrvLib.CeGetDataTableForParams("SELECT FORMID FROM AUTACCESS WHERE COMPANYID = @COMPANYID AND USERID = @USERID AND FORMID = 105  AND BUTTONID = @BUTTONID", SqlParams);
            if (ShowMesaj)
                if (dsTemp.Rows.Count > 0) SrvLib.MsgUyar("YETKİNİZ YOK !");
            return (dsTemp.Rows.Count == 0);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("GetYetkisiVar : " + ex.Message);
            return true;
        }
    }

    /// <summary>
    /// Returns the text of ProgramPath\SQL\&lt;tblname&gt;.SQL with one space in front, or an empty
    /// string when the folder or file is missing or the file is empty. Callers splice the result
    /// straight into WHERE clauses, so the file must hold a fragment that can follow a condition: a
    /// file holding AND GROUPCODE='A' turns ... STATUS=2 into ... STATUS=2 AND GROUPCODE='A'. The
    /// file is read again on every call.
    /// </summary>
    public String SQLDosyaVarmi(string tblname)
    {
        if (Directory.Exists(SrvLib.ProgramPath + "\\SQL\\"))
            if (File.Exists(SrvLib.ProgramPath + "\\SQL\\" + tblname + ".SQL"))
            {
                using (StreamReader str = new StreamReader(SrvLib.ProgramPath + "\\SQL\\" + tblname + ".SQL"))
                {
                    string strdata = str.ReadToEnd();
                    // Whitespace-only content still counts as non-empty and is returned; only a
                    // zero-length file gives the empty string.
                    if (strdata.Length > 0)
                        return " " + strdata;
                }
            }
        return "";
    }

    /// <summary>
    /// Writes all rows of dtServer into tableName with SqlCeBulkCopy on CedbGlobal. It then stamps
    /// LAST_REFRESH_DATE for that table in CESYSTABLES and calls SrvLib.HafizaTemizle. Failures are
    /// logged with the table name and rethrown, and GetServerRecord turns them into its failure
    /// text.
    /// </summary>
    private void DoBulkCopy(bool keepNulls, DataTable dtServer, string tableName, String[] KeyField, bool NewTable)
    {
        SqlCeBulkCopyOptions bulkCopyOptions = new SqlCeBulkCopyOptions();
        // The options start with no flags set; keepNulls adds KeepNulls through bitwise OR.
        // GetServerRecord, the caller here, passes true.
        if (keepNulls) bulkCopyOptions = bulkCopyOptions | SqlCeBulkCopyOptions.KeepNulls;
        using (SqlCeBulkCopy bulkCopy = new SqlCeBulkCopy(CedbGlobal, bulkCopyOptions))
        {
            bulkCopy.DestinationTableName = tableName;
            try
            {
                if (NewTable) KeyField = new string[0];
                bulkCopy.WriteToServer(dtServer);
                ArrayList SqlParams = new ArrayList();
                CeAddParams(SqlParams, "LAST_REFRESH_DATE", SrvLib.GetDate());
                CeAddParams(SqlParams, "NAME", tableName);
                // The UPDATE only touches an existing CESYSTABLES row. A table with no row there
                // gets no stamp and raises no error, because CeRunCommand just reports ok;0.
                CeRunCommand("UPDATE CESYSTABLES SET LAST_REFRESH_DATE = @LAST_REFRESH_DATE WHERE NAME = @NAME", SqlParams);
                SrvLib.HafizaTemizle();
            }
            catch (Exception ex)
            {
                SrvLib.WriteLog(tableName + " Hata DoBulkCopy:" + ex.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Rebuilds one local table by dropping it and pulling it from the server through
    /// SqlCeRemoteDataAccess, then matches its nvarchar sizes and indexes to the server.
    /// GetServerRecord calls it when SYSTEM.XML has ISS set to Checked during a full refresh.
    /// ServerSql is the SELECT to pull. For tables with a COMPANYID column, a WHERE text chosen by
    /// table name is appended. For STOCKTRANS and ACTTRANS, ServerSql is rebuilt over viewsql, the
    /// derived table from GetStockTransSql or GetActTransSql.
    /// </summary>
    public void RdaPull(String CeTableName, String ServerSql, String viewsql, String WHERE)
    {
        try
        {
            try
            {
                // The local connection is closed here. Every later local command in this method is
                // built by CeCreateCommand, which calls SrvLib.CeConnectdb before attaching
                // CedbGlobal.
                CedbGlobal.Close();
                // OLE DB connection string for the server side of the pull, built from SrvLib's
                // server, database, user and password fields.
                string connect_s = "Provider=SQLOLEDB;Data Source=" + SrvLib.ServerName + ";Initial Catalog=" + SrvLib.DatabaseName + ";User Id=" + SrvLib.Sqluser + ";Password=" + SrvLib.Sqlpass;
                if (rda == null)
                {
                    rda = new SqlCeRemoteDataAccess();
                    rda.InternetUrl = SrvLib.XmlDegerAl("SYSTEM.XML", "ISSURL");
                    rda.LocalConnectionString = CedbGlobal.ConnectionString;
                }
                // WHERE 0 = 1 returns no rows but the full column set, which is all that is needed
                // to see whether the server table has COMPANYID.
                dsTemp = SrvLib.GetDataTable_("SELECT * FROM " + CeTableName + " WHERE 0 = 1");
                string extend = "";
                // Pull creates the local table itself, so an existing copy is dropped first; the
                // drop goes through SrvLib.CeRunCommand.
                if (CeTabloVarmi(CeTableName))
                    SrvLib.CeRunCommand("DROP TABLE " + CeTableName, null);
                // Tables without COMPANYID are pulled with ServerSql alone, without any added
                // filter.
                if (dsTemp.Columns.IndexOf("COMPANYID") > -1)
                {
                    // COMPANY gets WHERE 1 = 1 so that the AND fragments below still yield valid
                    // SQL; every other table starts from SrvLib.CompanyWhere().
                    if (CeTableName != "COMPANY")
                        extend = " WHERE " + SrvLib.CompanyWhere();
                    else
                        extend = " WHERE 1 = 1";
                    // STOCK keeps rows with an empty SPECCODE9, STATUS 2 and MATRIX 0, plus the
                    // STOCK.SQL fragment. For example, extend becomes WHERE <company filter> AND
                    // ISNULL(SPECCODE9,'')='' AND STATUS=2 AND MATRIX=0, followed by the file text
                    // if there is any.
                    if (CeTableName == "STOCK") 
                        extend += " AND ISNULL(SPECCODE9,'')=''" +
                            " AND STATUS=2" +
                            " AND MATRIX=0" +
                            SQLDosyaVarmi("STOCK");
                    // STOCKBARCODES, STOCKPRICE and STOCKPICTURE are limited by an IN subquery
                    // over STOCK that uses the STOCK.SQL fragment and the same SPECCODE9 and
                    // STATUS rules. The fragment after the closing parenthesis comes from the file
                    // named in each branch, read by SQLDosyaVarmi.
                    if (CeTableName == "STOCKBARCODES")
                        extend += " AND STOCKID IN (SELECT STOCKID FROM STOCK WHERE COMPANYID = " + SrvLib.Companyid + "" +
                        ""+SQLDosyaVarmi("STOCK") + " AND SPECCODE9=''" +
                            " AND STATUS=2)" + 
                            SQLDosyaVarmi("STOCKBARCODES") ;
                    if (CeTableName == "STOCKPRICE") 
                        extend += " AND STOCKID IN (SELECT STOCKID FROM STOCK WHERE COMPANYID = " + SrvLib.Companyid + "" + 
                             ""+SQLDosyaVarmi("STOCK") + " AND SPECCODE9=''"+
                            "  AND STATUS=2 )" +
                            SQLDosyaVarmi("STOKPRICE");
                    if (CeTableName == "STOCKPICTURE")
                        extend += " AND STOCKID IN (SELECT STOCKID FROM STOCK WHERE COMPANYID = " + SrvLib.Companyid + "" + ""+SQLDosyaVarmi("STOCK") +
                            " AND SPECCODE9=''"+
                            "  AND STATUS=2)" +
                            SQLDosyaVarmi("STOCKPICTURE");
                    // AUTACCESS is limited to FORMID 105, the same form GetYetkisiVar queries, and
                    // then gets the BANK.SQL fragment.
                    if (CeTableName == "AUTACCESS") 
                        extend += " AND FORMID = 105 "+
                            SQLDosyaVarmi("BANK");
                    if (CeTableName == "BANK") 
                        extend += " AND DESCRIPTION=''" +
                            SQLDosyaVarmi("BANK");
                    // STOCKTRANSREC keeps receipts with NOTENT = 1. STOCKTRANSRECITEM keeps only
                    // items whose RECEIPTID belongs to such a receipt of the current company, so
                    // headers and items arrive as a matching set.
                    if (CeTableName == "STOCKTRANSREC") extend += " AND NOTENT = 1";
                    if (CeTableName == "STOCKTRANSRECITEM") 
                        extend += " AND RECEIPTID IN (SELECT A.RECEIPTID FROM STOCKTRANSREC A " + 
                            " WHERE A.COMPANYID = " + SrvLib.Companyid + " AND A.NOTENT = 1)";
                    // ACT keeps STATUS 2 accounts together with the ACT.SQL fragment. GLBADDRESS,
                    // ACTVISIT and ACTSTOCKCONT below are limited to the ACTID values of that same
                    // account set.
                    if (CeTableName == "ACT")
                        extend += " AND STATUS=2 " + 
                        SQLDosyaVarmi("ACT");
                    if (CeTableName == "GLBADDRESS")
                        extend += " AND CARDID IN (SELECT ACTID FROM ACT WHERE STATUS=2 AND COMPANYID = " + SrvLib.Companyid + 
                            SQLDosyaVarmi("ACT") + ")";
                    if (CeTableName == "ACTVISIT")
                        extend += " AND ACTID IN (SELECT ACTID FROM ACT WHERE STATUS=2 AND COMPANYID = " + SrvLib.Companyid + 
                             SQLDosyaVarmi("ACT") + ")";
                    if (CeTableName == "ACTSTOCKCONT") 
                        extend += " AND ACTID IN (SELECT ACTID FROM ACT WHERE STATUS = 2 AND COMPANYID = " + SrvLib.Companyid +
                        SQLDosyaVarmi("ACT") + ")";
                    // For STOCKTRANS, ServerSql is replaced by a SELECT over viewsql limited to
                    // stocks that pass the STOCK rules. The caller's ServerSql is not used for
                    // this table, and extend is emptied so the company filter is not appended a
                    // second time.
                    if (CeTableName == "STOCKTRANS")
                    {
                        ServerSql = "SELECT * FROM " + viewsql;
                        ServerSql += " WHERE STOCKID IN (SELECT STOCKID FROM " + 
                        " STOCK " + 
                        "  WHERE ISNULL(SPECCODE9,'')='' AND STATUS=2 AND MATRIX=0 AND COMPANYID = " + SrvLib.Companyid + SQLDosyaVarmi("STOCK") + ")";
                        extend = "";
                    }
                    // ACTTRANS follows the same pattern, limited to STATUS 2 accounts with the
                    // ACT.SQL fragment.
                    if (CeTableName == "ACTTRANS")
                    {
                        ServerSql = "SELECT * FROM " + viewsql;
                        ServerSql += " WHERE ACTID IN (SELECT A.ACTID FROM ACT WHERE COMPANYID = " + SrvLib.Companyid +  SQLDosyaVarmi("ACT") + " AND STATUS=2)";
                        extend = "";
                    }
                }
                try
                {
                // TrackingOff pulls the rows without change tracking, and AlterColumnSize then
                // resizes the nvarchar columns to the server lengths.
                rda.Pull(CeTableName, ServerSql + extend, connect_s, RdaTrackOption.TrackingOff);
                AlterColumnSize(CeTableName);
                }
                catch (SqlException sqlex)
                {
                    throw new Exception(sqlex.Message + " TableName : " + CeTableName);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + " TableName : " + CeTableName);
                }                 
            }
            catch(SqlCeException sqlceex)
            {
                SrvLib.MsgUyar(sqlceex.Message);
            }
            catch (Exception ex)
            {
                // Report errors
                SrvLib.MsgUyar(ex.Message);
                throw;
            }                     
        }
        finally
        {
        }         
        // Create table index
        CeCreateIndex(CeTableName);        
    }

    /// <summary>
    /// Makes local nvarchar column sizes match the server. It reads each local NVARCHAR column with
    /// its CHARACTER_MAXIMUM_LENGTH and finds the server column of the same name among syscolumns
    /// rows with xtype 231. When the two numbers differ it runs ALTER COLUMN: a local length 30
    /// against a server length 40 gives ALTER TABLE T ALTER COLUMN NAME NVARCHAR(40). Columns found
    /// on only one side are left alone, and every error, including a failed ALTER, is swallowed.
    /// </summary>
    public void AlterColumnSize(String TableName)
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            CeAddParams(SqlParams, "TABLE_NAME", TableName);
            ArrayList ServerParams = new ArrayList();
            SrvLib.AddParams_(ServerParams, "NAME", TableName);
            DataTable dtCEfields = CeGetDataTableForParams("select COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH from INFORMATION_SCHEMA.columns WHERE TABLE_NAME = @TABLE_NAME AND DATA_TYPE = 'NVARCHAR'", SqlParams);
            DataTable dtMSSQLfields = SrvLib.GetDataTableForParams_("SELECT b.name, b.length FROM SYSOBJECTS A, SYSCOLUMNS B where a.id = b.id and a.name = @NAME and b.xtype = 231", ServerParams);
            for (int i = 0; i < dtCEfields.Rows.Count; i++)
            {
                for (int x = 0; x < dtMSSQLfields.Rows.Count; x++)
                {
                    if (dtMSSQLfields.Rows[x]["name"].ToString() == dtCEfields.Rows[i]["COLUMN_NAME"].ToString())
                    {
                        if (SrvLib.FieldToInt(dtMSSQLfields.Rows[x]["length"]) != SrvLib.FieldToInt(dtCEfields.Rows[i]["CHARACTER_MAXIMUM_LENGTH"]))
                            CeRunCommand("ALTER TABLE " + TableName + " ALTER COLUMN " + dtCEfields.Rows[i]["COLUMN_NAME"].ToString() + " NVARCHAR(" +dtMSSQLfields.Rows[x]["length"].ToString() + ")", null);                       
                        // Stops at the first server column with the same name; names are compared
                        // exactly, case included.
                        break;
                    }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Fetches today's GLBCURRTRANS rows, keyed by CURRDATE and CURRCODE, through GetServerRecord
    /// without deleting local rows. The parameter list is built with SrvLib.AddParams_ because the
    /// WHERE text runs on the server.
    /// </summary>
    public void GetGunlukDoviz()
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            String[] KeyFields = new String[2] { "CURRDATE", "CURRCODE" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "CURRDATE", SrvLib.GetDate());
            GetServerRecord(tblGLBCURRTRANS[0], KeyFields, tblGLBCURRTRANS, false, " WHERE CURRDATE = @CURRDATE", SqlParams);
        }
        catch (Exception ex)
        {
            SrvLib.MsgUyar("Dovizler Alınamadı.\nHata : " + ex.Message);
        }
    }
    
    /// <summary>
    /// Runs a non-query and returns ok; followed by the affected row count, so an UPDATE that
    /// matched nothing returns ok;0, which UpdateStock checks to decide on an INSERT. Failures are
    /// logged with the SQL expanded by SrvLib.GetSqlAcikHaldeCe and rethrown as a plain Exception
    /// carrying only the message, so callers cannot catch them as SqlCeException. A null command
    /// from CeCreateCommand is accepted by using, fails at ExecuteNonQuery and takes the general
    /// handler.
    /// </summary>
    public String CeRunCommand(String sqlString, ArrayList SqlParams)
    {        
        using (SqlCeCommand dbCommand = CeCreateCommand(sqlString, SqlParams))
        {
            try
            {
                int rowsAffected = dbCommand.ExecuteNonQuery();
                return "ok;" + rowsAffected;
            }
            catch (SqlCeException ex)
            {
                SrvLib.WriteLog("CeRunCommandSql : " + SrvLib.GetSqlAcikHaldeCe(sqlString, SqlParams) + " > " + SrvLib.GetErrors(ex));
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                SrvLib.WriteLog("CeRunCommand : " + SrvLib.GetSqlAcikHaldeCe(sqlString, SqlParams) + ex.Message);
                throw new Exception(ex.Message);
            }
        }
    }
 
    /// <summary>
    /// Checks INFORMATION_SCHEMA.TABLES for an exact name. A failed query comes back as null from
    /// CeGetDataTableForParams and is treated as a missing table.
    /// </summary>
    public bool CeTabloVarmi(String TableName)
    {
        ArrayList SqlParams = new ArrayList();
        CeAddParams(SqlParams, "TABLE_NAME", TableName);
        DataTable dt = CeGetDataTableForParams("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TABLE_NAME",SqlParams);
        if (dt == null) return false;
        return (dt.Rows.Count > 0);
    }

    /// <summary>
    /// Both names are placed in the SQL text inside single quotes, so neither may contain a quote
    /// character.
    /// </summary>
    public bool CeAlanVarmi(String TableName, String FieldName)
    {
        DataTable dt = CeGetDataTableForParams("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS " + 
            " WHERE TABLE_NAME = '" + TableName + "' AND COLUMN_NAME = '" + FieldName + "'", null);
        return (dt.Rows.Count > 0);
    }

    public void AddColumn(DataTable tbl, String TableName, String FieldName, String FieldType, Int32 Identity ) 
    {         
        ArrayList SqlParams = new ArrayList();
        CeAddParams(SqlParams, "NAME", TableName);
        CeAddParams(SqlParams, "LAST_REFRESH_DATE", SrvLib.StrToDateTime("01.01.1900"));
        CeUpdateTable("CESYSTABLES", SqlParams, "NAME = '" + TableName + "'");

        // ToUpper follows the current culture: under Turkish rules a lowercase i becomes a dotted
        // İ, so datetime would read DATETİME without the Replace. DECIMAL is then mapped to FLOAT.
        FieldType = FieldType.ToUpper().Replace("İ", "I");
        if (FieldType == "DECIMAL") FieldType = "FLOAT";
        Boolean TableExists = (tbl != null);
        Boolean ColumnExists = false;
        string sSQL = "";

        string extend = "";
        // Identity carries the server colstat value passed in by CeCreateTable; only the value 1
        // adds IDENTITY (1,1).
        if (Identity == 1) extend = " IDENTITY (1,1) ";

        ColumnExists = false;
        if (TableExists)
        {
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                ColumnExists = (tbl.Columns.IndexOf(FieldName) != -1);
                if (ColumnExists)
                {
                    break;
                }
            }
        }
        // Example: with tbl null, FieldName UNITID, type int and Identity 0 the command is CREATE
        // TABLE STOCKUNIT (UNITID INT). With tbl loaded and no UNITID column it is ALTER TABLE
        // STOCKUNIT ADD UNITID INT.
        if (TableExists)
            sSQL = "ALTER TABLE " + TableName;
        else
            sSQL = "CREATE TABLE " + TableName;
        // add column       
        if (!ColumnExists)
        {
            if (TableExists)
                sSQL = sSQL + " ADD " + FieldName + " " + FieldType + extend;
            else
                sSQL = sSQL + " (" + FieldName + " " + FieldType + extend + ")";
            CeRunCommand(sSQL, null);
        }
    }

    /// <summary>
    /// Same as CeGetDataTableForParams with no parameters, including the null result on failure.
    /// </summary>
    public DataTable CeGetDataTable(string sqlCommand)
    {
        return CeGetDataTableForParams(sqlCommand, null);
    }
    
    /// <summary>
    /// Runs a query on the local database and returns the first result table, or null on any
    /// failure, so every caller that reads Rows depends on the query succeeding. An error whose
    /// message contains The column name is not valid also shows SrvLib's warning dialog before null
    /// is returned. Every failure is logged with the SQL text. The finally block disposes the
    /// command and adapter whether or not the fill worked.
    /// </summary>
    public DataTable CeGetDataTableForParams(string sqlCommand, ArrayList SqlParams)
    {
        DataSet ds = new DataSet();
        SqlCeCommand dbCommand = CeCreateCommand(sqlCommand, CommandType.Text, SqlParams);
        SqlCeDataAdapter sqlAdapter = new SqlCeDataAdapter();
        
        try
        {            
            sqlAdapter.SelectCommand = dbCommand;
            sqlAdapter.Fill(ds);
            return ds.Tables[0];   
        }
        catch (SqlCeException sqlEx)
        {
            if (sqlEx.Message.IndexOf("The column name is not valid") != -1)
                SrvLib.MsgUyar("'Veri Al/Ver' Menüsünden\n 'Ana Makinadan Veri Al'\nİşlemini Yapmalısınız");
            SrvLib.WriteLog("CeDataTable getirmede hata Sql : " + sqlCommand + " > " + SrvLib.GetErrors(sqlEx));
            return null;
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("CeDataset getirmede hata : " + sqlCommand + " = " + ex.Message);
            return null;
        }
        finally
        {
            dbCommand.Dispose();
            sqlAdapter.SelectCommand.Dispose();
            sqlAdapter.Dispose();
        }
    }

    /// <summary>
    /// Copies the server's index definitions onto a local table. For each named index in sysindexes
    /// it lists the key columns from sysindexkeys in colid order and keeps only those the local
    /// table has. It runs CREATE INDEX, or CREATE UNIQUE INDEX when status reads 2066. STOCK and
    /// STOCKDEPOTREM then get fixed extra indexes. CeRunCommand throws when an index already
    /// exists, so callers run this right after a table is made: CeCreateTable only for a new table,
    /// RdaPull after its drop and pull.
    /// </summary>
    public void CeCreateIndex(String TableName)
    {
        ArrayList SqlParams = new ArrayList();
        SrvLib.AddParams_(SqlParams, "NAME", TableName);
        DataTable dtindex = SrvLib.GetDataTableForParams_("select name, id, indid, status FROM sysindexes where id in (select id from sysobjects where name = @NAME) and groupid = 1 and name is not null", SqlParams);
        DataTable dt;
        // An empty local result holding only the column names, used to skip key columns the local
        // table lacks.
        DataTable dtField = SrvLib.CeGetDataTable("select * from " + TableName + " where 0 = 1");
        string sSQL = "";
        for (int i = 0; i < dtindex.Rows.Count; i++)
        {
            if (dtindex.Rows[i]["status"].ToString() == "2066") sSQL = "CREATE UNIQUE INDEX " + dtindex.Rows[i]["name"] + " ON " + TableName + "(";
                else sSQL = "CREATE INDEX " + dtindex.Rows[i]["name"] + " ON " + TableName + " (";
            dt = SrvLib.GetDataTable_("select b.name from sysindexkeys a, syscolumns b " +
            " where a.id = b.id " +
            " and a.colid = b.colid " +
            " and a.id = '" + dtindex.Rows[i]["id"] + "' and a.indid = " + dtindex.Rows[i]["indid"] + " ORDER BY a.colid");
            // Example: server keys COMPANYID, X, STOCKID with X missing locally build
            // (COMPANYID,STOCKID. Keys COMPANYID, STOCKID, X build (COMPANYID,STOCKID, with a
            // trailing comma that the next step cuts.
            for (int x = 0; x < dt.Rows.Count; x++)
            {
                if (dtField.Columns.IndexOf(dt.Rows[x]["name"].ToString()) == -1) 
                {
                    continue;
                }
                sSQL += dt.Rows[x]["name"];
                if (x < dt.Rows.Count - 1)
                    sSQL += ",";
            }
            if (sSQL[sSQL.Length - 1] == ',')
                sSQL = sSQL.Substring(0, sSQL.Length - 1);
            sSQL += ")";
            // If no key column exists locally, the text ends in () and the index is skipped.
            if (sSQL.IndexOf("()") == -1)
                CeRunCommand(sSQL, null);
        }
        // The extra STOCK indexes cover STOCKNAME, and COMPANYID combined with STOCKNAME, STOCKID,
        // GROUPCODE, SPECCODE1 and SPECCODE2. Each name is a prefix plus the table name, for
        // example IX_CS_NAMESTOCK.
        if (TableName == "STOCK")
        {
            sSQL = "CREATE INDEX IX_CS_NAME" + TableName + " ON " + TableName + " (STOCKNAME)";
            CeRunCommand(sSQL, null);
        
            sSQL = "CREATE INDEX IX_CS" + TableName + " ON " + TableName + " (COMPANYID,STOCKNAME)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSD" + TableName + " ON " + TableName + " (COMPANYID,STOCKID)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSDG" + TableName + " ON " + TableName + " (COMPANYID,GROUPCODE)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSDGS" + TableName + " ON " + TableName + " (COMPANYID,GROUPCODE,SPECCODE1)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSDGSD_11" + TableName + " ON " + TableName + " (COMPANYID,SPECCODE1)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSDGSD" + TableName + " ON " + TableName + " (COMPANYID,SPECCODE2)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX_CSDGSD_1" + TableName + " ON " + TableName + " (COMPANYID,GROUPCODE,SPECCODE1,SPECCODE2)";
            CeRunCommand(sSQL, null);
        }
        // STOCKDEPOTREM gets indexes on COMPANYID, STOCKID, DEPOTID and on COMPANYID, STOCKID,
        // named IXSTOCKDEPOTREM and IXSTOCKDEPOTREM1.
        if (TableName == "STOCKDEPOTREM")
        {
            sSQL = "CREATE INDEX IX" + TableName + " ON " + TableName + " (COMPANYID, STOCKID, DEPOTID)";
            CeRunCommand(sSQL, null);

            sSQL = "CREATE INDEX IX" + TableName + "1 ON " + TableName + " (COMPANYID, STOCKID)";
            CeRunCommand(sSQL, null);
        }
    }

    /// <summary>
    /// Creates or extends a local table from the server definition. With a column list, the server
    /// schema is read from the view VE_&lt;name&gt; and only the listed columns are added; with
    /// null, all of the server table's columns are added. The query maps server types to local
    /// ones: varchar and nvarchar to nvarchar(length), text to nvarchar(2000), smalldatetime to
    /// datetime. Indexes are built only when the table did not exist beforehand. Any error is
    /// swallowed, which can leave a table with only some of its columns.
    /// </summary>
    public void CeCreateTable(String TableName, String[] VFieldList)
    {
        try
        {
            if (VFieldList != null)
                TableName = "VE_" + TableName;
            DataTable dt = SrvLib.GetDataTable_("SELECT b.name, case when c.name = 'varchar' or c.name = 'nvarchar' then 'nvarchar(' + convert(varchar, b.length) + ')'" + //SUNUCU SQL
            " when c.name = 'text' then 'nvarchar(' + convert(varchar, 2000) + ')'" +
            " when c.name = 'smalldatetime' then 'datetime'" +
            " else c.name end columntype, b.length size, b.colstat FROM sysobjects a, syscolumns b, systypes c " +
            " where a.id = b.id " +
            " and b.xusertype  = c.xusertype and a.name = '" + TableName + "' " +
             " order by b.colid"); // MSSQL
            // The prefix is removed again because the local table has the plain name.
            TableName = TableName.Replace("VE_", "");
            Boolean TableExists = CeTabloVarmi(TableName);
            Boolean IndexFlag = !TableExists;
            DataTable tbl = null;
            if (TableExists) tbl = CeGetDataTableForParams("SELECT * FROM " + TableName + " WHERE 0 = 1", null);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The scan starts at element 0, the table name. For descriptors such as
                // EMPLOYEEPICTURE, whose column list repeats the table name, that column is found
                // either way.
                if (VFieldList != null)
                {
                    for (int x = 0; x < VFieldList.Length; x++)
                        if (VFieldList[x] == dt.Rows[i]["name"].ToString())
                        {
                            AddColumn(tbl, TableName, dt.Rows[i]["name"].ToString(), dt.Rows[i]["columntype"].ToString(), SrvLib.FieldToInt(dt.Rows[i]["colstat"]));
                            break;
                        }
                }
                else
                    AddColumn(tbl, TableName, dt.Rows[i]["name"].ToString(), dt.Rows[i]["columntype"].ToString(), SrvLib.FieldToInt(dt.Rows[i]["colstat"]));
                // After the first AddColumn creates the table, its schema is loaded so that later
                // columns go through ALTER TABLE ... ADD. For a new STOCKUNIT, the first matched
                // column gives CREATE TABLE and the following ones give ALTER TABLE.
                if (!TableExists)
                {
                    TableExists = CeTabloVarmi(TableName);
                    if (TableExists) tbl = CeGetDataTableForParams("SELECT * FROM " + TableName + " WHERE 0 = 1", null);
                }
            }

            if (IndexFlag)
                CeCreateIndex(TableName);
        }
        catch
        { }
    }

    /// <summary>
    /// These overloads pass SqlDbType.Xml, which the main overload treats as no explicit type.
    /// </summary>
    public void CeAddParams(ArrayList SqlParams, String ParameterName)
    {
        CeAddParams(SqlParams, ParameterName, null, SqlDbType.Xml);
    }

    public void CeAddParams(ArrayList SqlParams, String ParameterName, Object Value)
    {
        CeAddParams(SqlParams, ParameterName, Value, SqlDbType.Xml);
    }

    public void CeAddParams(ArrayList SqlParams, String ParameterName, Object Value, SqlDbType VDbType)
    {
        if (ParameterName.Contains("_temp_")) return;
        Boolean InUse = false;
        SqlCeParameter prm = new SqlCeParameter();
        foreach (SqlCeParameter str in SqlParams)
        {
            if (str.ParameterName == "@" + ParameterName)
            {
                prm = str;
                InUse = true;
                break;
            }
        }

        prm.ParameterName = "@" + ParameterName;
        if (VDbType != SqlDbType.Xml) prm.SqlDbType = VDbType;
        if (Value != null)
        {
            if (VDbType==SqlDbType.Float)
            prm.Value = SrvLib.StrToFloat(Value.ToString());
            else
                prm.Value = Value; 
        }
        if (!InUse) SqlParams.Add(prm);
    }

    /// <summary>
    /// Exact, case-sensitive linear search; KeyField must not be null.
    /// </summary>
    public Boolean IsKeyField(String[] KeyField, String FindField)
    {
        for (int i = 0; i < KeyField.Length; i++)
            if (KeyField[i] == FindField) return true;
        return false;
    }

    /// <summary>
    /// Builds the derived table that GetServerRecord reads STOCKTRANS from, ending in the alias A
    /// so ServerTableWhere can follow it. hz maps to a day count: Devir 0, BirHafta 7, BirAy 30,
    /// Ikiay 60, UcAy 90, Tumu none. With N days the result is one summary row per company, period
    /// and stock holding the QENTRY and QEXIT sums before GETDATE() - N, UNION ALL the detail rows
    /// from then to now. Devir gives only summary rows up to now; Tumu gives only the unfiltered
    /// detail rows.
    /// </summary>
    private String GetStockTransSql(lorvilioLib.HareketZamanlari hz)
    {
        String Days = "";
        String sSQL = "";
        if (hz == lorvilioLib.HareketZamanlari.Devir) Days = "0";
        else if (hz == lorvilioLib.HareketZamanlari.BirHafta) Days = "7";
        else if (hz == lorvilioLib.HareketZamanlari.BirAy) Days = "30";
        else if (hz == lorvilioLib.HareketZamanlari.Ikiay) Days = "60";
        else if (hz == lorvilioLib.HareketZamanlari.UcAy) Days = "90";
        else if (hz == lorvilioLib.HareketZamanlari.Tumu) Days = "";

        // opening balance row per stock, summing everything before the period
        if (Days != "")
        {
            // The summary row mirrors the detail column list so the UNION ALL lines up. It is
            // dated at the cutoff and carries ROOT 302, ITEMNO 0, zero PRICE and TOTAL, and
            // SrvLib.UserDepotId as DEPOTID. Adding a column to either SELECT needs the same
            // column in the other.
            sSQL = "SELECT COMPANYID, CPERIODID, STOCKID, " + SrvLib.UserDepotId + " AS DEPOTID, GETDATE() - " + Days + " TRANSDATE, CONVERT(SMALLINT,0) AS  ITEMNO," +
                "         'DEVİR' AS DESCRIPTION,  CONVERT(SMALLINT,302) ROOT, CONVERT(SMALLINT,0) ROOTID, '0' ROOTRECEIPTNO, CONVERT(SMALLINT,0) ROOTRECEIPTITEMNO," +
                "         SUM(QENTRY) QENTRY, SUM(QEXIT) QEXIT, CONVERT(FLOAT,0) AS PRICE, CONVERT(FLOAT,0) AS TOTAL, '' TRANSCODE ,0 ACTID FROM STOCKTRANS WHERE " + SrvLib.CompanyWhere() +
                " AND TRANSDATE < GETDATE() - " + Days;
            // A positive UserDepotId limits both halves to that depot; a value of 0 or less keeps
            // every depot.
            if (SrvLib.UserDepotId > 0)
                sSQL += " AND DEPOTID = " + SrvLib.UserDepotId;
            sSQL += " GROUP BY COMPANYID, CPERIODID, STOCKID ";
            if (Days != "0")
                sSQL += " UNION ALL ";
        }
        if (Days != "0")
        {
            sSQL += " SELECT COMPANYID, CPERIODID, STOCKID, DEPOTID, TRANSDATE, ITEMNO, DESCRIPTION, ROOT, ROOTID, ROOTRECEIPTNO, ROOTRECEIPTITEMNO, QENTRY, QEXIT, PRICE, TOTAL, TRANSCODE ,ACTID FROM STOCKTRANS " +
                " WHERE " + SrvLib.CompanyWhere();
            if (SrvLib.UserDepotId > 0)
                sSQL += " AND DEPOTID = " + SrvLib.UserDepotId;
            if (Days != "")
                sSQL += " AND TRANSDATE BETWEEN GETDATE() - " + Days + " AND GETDATE()";
        }
        // Example for BirHafta: (SELECT ... summary ... UNION ALL SELECT ... WHERE ... AND
        // TRANSDATE BETWEEN GETDATE() - 7 AND GETDATE()) A.
        sSQL = "(" + sSQL + ")";
        sSQL += " A";
        return sSQL;
    }

    /// <summary>
    /// Returns a query giving, per stock and price type, the price from the log row with the
    /// second-highest ITEMNO. Subquery B finds the top ITEMNO per pair. The outer query keeps the
    /// other rows, takes MAX(A.ITEMNO) among them and reads that row's price, so items 1, 2 and 3
    /// yield the price of item 2. A pair with a single log row has nothing left and is not
    /// returned. COMPANYID is added to the caller's VSqlParam list.
    /// </summary>
    private String GetStockPriceLog(String ServerTableWhere, ArrayList VSqlParam)
    {
        SrvLib.AddParams_(VSqlParam, "COMPANYID", SrvLib.Companyid);
        // The leading company clause is cut from ServerTableWhere so the rest, such as the
        // EDITDATE test, can be appended inside B after WHERE COMPANYID = @COMPANYID. The cut only
        // happens when the text matches exactly, which depends on what SrvLib.CompanyWhere()
        // returns.
        return "SELECT A.COMPANYID, A.STOCKID, A.STOCKPRICETYPEID, (SELECT P.PRICE FROM STOCKPRICELOG P WHERE P.COMPANYID = @COMPANYID" +
            " AND P.STOCKID = A.STOCKID AND P.STOCKPRICETYPEID = A.STOCKPRICETYPEID AND P.ITEMNO = MAX(A.ITEMNO)) PRICE " +
            " FROM STOCKPRICELOG A, (SELECT STOCKID, STOCKPRICETYPEID, MAX(ITEMNO) ITEMNO FROM STOCKPRICELOG WHERE COMPANYID = @COMPANYID " +
            ServerTableWhere.Replace(" WHERE  COMPANYID = " + SrvLib.Companyid, "") +
            " GROUP BY STOCKID, STOCKPRICETYPEID ) B " +
            " WHERE A.COMPANYID = @COMPANYID AND A.STOCKID = B.STOCKID " +
            " AND A.STOCKPRICETYPEID = B.STOCKPRICETYPEID " +
            " AND A.ITEMNO <> B.ITEMNO " +
            " GROUP BY A.COMPANYID, A.STOCKID, A.STOCKPRICETYPEID";
    }

    /// <summary>
    /// Builds the ACTTRANS derived table the same way as GetStockTransSql, with the same day counts
    /// for hz. It produces a summary row per company, period and account with the DEBIT and CREDIT
    /// sums before the cutoff, plus the detail rows inside the window. Summary rows carry ROOT 415,
    /// and there is no depot filter or DEPOTID column.
    /// </summary>
    private String GetActTransSql(lorvilioLib.HareketZamanlari hz)
    {
        String Days = "";
        String sSQL = "";
        if (hz == lorvilioLib.HareketZamanlari.Devir) Days = "0";
        else if (hz == lorvilioLib.HareketZamanlari.BirHafta) Days = "7";
        else if (hz == lorvilioLib.HareketZamanlari.BirAy) Days = "30";
        else if (hz == lorvilioLib.HareketZamanlari.Ikiay) Days = "60";
        else if (hz == lorvilioLib.HareketZamanlari.UcAy) Days = "90";
        else if (hz == lorvilioLib.HareketZamanlari.Tumu) Days = "";

        // opening balance row per account, summing everything before the period
        if (Days != "")
        {
            sSQL = "SELECT COMPANYID, CPERIODID, ACTID, GETDATE() - " + Days + " TRANSDATE, CONVERT(SMALLINT,0) ITEMNO," +
                "         'DEVİR' AS DESCRIPTION, CONVERT(SMALLINT,415) ROOT, CONVERT(SMALLINT,0) ROOTID, '0' ROOTRECEIPTNO, CONVERT(SMALLINT,0) ROOTRECEIPTITEMNO," +
                "         SUM(DEBIT) DEBIT, SUM(CREDIT) CREDIT, '' TRANSCODE " +
                " FROM ACTTRANS WHERE " + SrvLib.CompanyWhere() + " AND TRANSDATE < GETDATE() - " + Days +
                " GROUP BY COMPANYID, CPERIODID, ACTID ";
            if (Days != "0")
                sSQL += " UNION ALL ";
        }
        if (Days != "0")
        {
            sSQL += " SELECT COMPANYID, CPERIODID, ACTID, TRANSDATE, ITEMNO, DESCRIPTION, ROOT," +
                "         ROOTID, ROOTRECEIPTNO, ROOTRECEIPTITEMNO, DEBIT, CREDIT, TRANSCODE " +
                " FROM ACTTRANS " +
                " WHERE " + SrvLib.CompanyWhere();
            if (Days != "")
                sSQL += " AND TRANSDATE BETWEEN GETDATE() - " + Days + " AND GETDATE()";
        }
        // With Tumu the text is just the unfiltered SELECT in parentheses, followed by A.
        sSQL = "(" + sSQL + ")";
        sSQL += " A";
        return sSQL;
    }

    /// <summary>
    /// Always encodes as GIF, whatever the source format; ToArray copies the bytes out of the
    /// memory stream.
    /// </summary>
    public byte[] imageToByteArray(Image imageIn)
    {
        MemoryStream ms = new MemoryStream();
        imageIn.Save(ms, ImageFormat.Gif);
        return ms.ToArray();
    }

    /// <summary>
    /// Defaults hz to Tumu and OrderBy to empty.
    /// </summary>
    public String GetServerRecord(String TableName, String[] KeyField, String[] ValueField, Boolean DeleteRecord, String ServerTableWhere, ArrayList VSqlParam)
    {
        return GetServerRecord(TableName, KeyField, ValueField, DeleteRecord, ServerTableWhere, VSqlParam, lorvilioLib.HareketZamanlari.Tumu);
    }

    public String GetServerRecord(String TableName, String[] KeyField, String[] ValueField, Boolean DeleteRecord, String ServerTableWhere, ArrayList VSqlParam, lorvilioLib.HareketZamanlari hz)
    {
        return GetServerRecord(TableName, KeyField, ValueField, DeleteRecord, ServerTableWhere, "", VSqlParam, hz);
    }

    /// <summary>
    /// Copies one server table into the local table of the same name. It returns an empty string on
    /// success, or a failure text naming the table, which CeTabloGuncelle collects. It builds the
    /// column list from ValueField and orders paging by the server table's first index. It then
    /// either hands over to RdaPull, or counts the matching server rows and reads them in pages
    /// with ROW_NUMBER. Without SrvLib.DegisenAl each page is bulk copied into an emptied table;
    /// with it each row is updated in place or inserted. VSqlParam holds server parameters, since
    /// it only goes to SrvLib's server queries.
    /// </summary>
    public String GetServerRecord(String TableName, String[] KeyField, String[] ValueField, Boolean DeleteRecord, String ServerTableWhere, String OrderBy, ArrayList VSqlParam, lorvilioLib.HareketZamanlari hz)
    {
        try
        {
            SrvLib.ProgresBarStepRecord("Dosya Hazırlanıyor");
            Application.DoEvents();
            DataTable dtServer;
            DataTable dtLocal = new DataTable();
            String SourceTable = TableName;
            String FieldList = "";
            String OrderFields = "";
            String sSQL = "";
            // STOCK and STOCKDEPOTREM use pages of 5000 rows, every other table 200000. Example:
            // 12000 matching STOCK rows are read as rows 1-5000, 5001-10000 and 10001-15000, the
            // last page holding 2000.
            int PageSize = 200000;
            if (TableName == "STOCK" || TableName == "STOCKDEPOTREM") PageSize = 5000;
            int RecordCount, Position;

            // Element 0 is the table name, so columns start at index 1; a one-element descriptor
            // leaves the list empty, and it becomes *. tblSTOCKUNIT gives
            // COMPANYID,UNITID,UNITNAME. REMTYPENAME is cut to its first character on the server.
            for (int i = 1; i < ValueField.Length; i++)
            {
                if (FieldList != "") FieldList += ",";
                if (ValueField[i] == "REMTYPENAME")
                    FieldList += "LEFT(REMTYPENAME, 1) AS REMTYPENAME";
                else
                    FieldList += ValueField[i];
            }
            if (FieldList == "") FieldList = "*";

            // order the pages by the first index of the server table
            ArrayList IndexParams = new ArrayList();
            SrvLib.AddParams_(IndexParams, "NAME", TableName);
            // Only the first row of sysindexes is used, and its key columns, in colid order,
            // become OrderFields. A table with no named index falls back to its first column.
            dsTemp = SrvLib.GetDataTableForParams_("select name, id, indid, status FROM sysindexes where id in (select id from sysobjects where name = @NAME) and groupid = 1 and name is not null", IndexParams);
            if (SrvLib.KayıtVarmi(dsTemp))
                dsTemp = SrvLib.GetDataTable_("select b.name from sysindexkeys a, syscolumns b where a.id = b.id " +
                    " and a.colid = b.colid " +
                    " and a.id = " + dsTemp.Rows[0]["id"] + " and a.indid = " + dsTemp.Rows[0]["indid"] + " ORDER BY a.colid");
            if (SrvLib.KayıtVarmi(dsTemp))
            {
                for (int i = 0; i < dsTemp.Rows.Count; i++)
                {
                    if (OrderFields != "") OrderFields += ",";
                    OrderFields += dsTemp.Rows[i]["name"].ToString();
                }
            }
            if (OrderFields == "")
            {
                dtServer = SrvLib.GetDataTable_("SELECT * FROM " + TableName + " WHERE 0 = 1");
                OrderFields = dtServer.Columns[0].ColumnName;
            }

            if (TableName == "STOCKTRANS")
                SourceTable = GetStockTransSql(hz);
            else if (TableName == "ACTTRANS")
                SourceTable = GetActTransSql(hz);

            // With ISS set to Checked in SYSTEM.XML during a full refresh, the table is pulled
            // through RdaPull instead of being paged. The source is VE_<table> when a column list
            // exists, otherwise the table itself, and the derived SourceTable is passed along for
            // the transaction tables. The refresh date is stamped, and the method returns before
            // the paging code.
            if (SrvLib.XmlDegerAl("SYSTEM.XML", "ISS") == "Checked")
                if (!SrvLib.DegisenAl)
                {
                    if (FieldList != "*")
                        RdaPull(TableName, "SELECT " + FieldList + " FROM VE_" + TableName, SourceTable, ServerTableWhere);
                    else
                        RdaPull(TableName, "SELECT " + FieldList + " FROM  " + TableName, SourceTable, ServerTableWhere);
                    ArrayList RefreshParams = new ArrayList();
                    CeAddParams(RefreshParams, "LAST_REFRESH_DATE", SrvLib.GetDate());
                    CeAddParams(RefreshParams, "NAME", TableName);
                    CeRunCommand("UPDATE CESYSTABLES SET LAST_REFRESH_DATE = @LAST_REFRESH_DATE WHERE NAME = @NAME", RefreshParams);
                    return "";
                }

            // full refresh: take every record regardless of edit date
            if (!SrvLib.DegisenAl)
            {
                // On a full refresh, an @EDITDATE parameter is reset to 01.01.1900 so that the
                // ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE filter matches every row. The test
                // relies on a parameter's ToString giving its name.
                if (VSqlParam != null)
                {
                    for (int i = 0; i < VSqlParam.Count; i++)
                    {
                        if (VSqlParam[i].ToString() == "@EDITDATE")
                        {
                            SrvLib.AddParams_(VSqlParam, "EDITDATE", SrvLib.StrToDateTime("01.01.1900"));
                            break;
                        }
                    }
                }
            }

            // Counts the matching server rows over SourceTable plus ServerTableWhere. The local
            // count is only passed on to DoBulkCopy as its NewTable flag. A null server result
            // leaves RecordCount at 0.
            dtServer = SrvLib.GetDataTableForParams_("SELECT COUNT(1) AS KAYIT_SAYISI FROM " + SourceTable + ServerTableWhere, VSqlParam);
            dtLocal = SrvLib.CeGetDataTableForParams("SELECT COUNT(1) AS KAYIT_SAYISI FROM " + SourceTable, null);
            RecordCount = 0;
            if (dtServer != null) RecordCount = SrvLib.FieldToInt(dtServer.Rows[0]["KAYIT_SAYISI"]);
            Position = 0;
            SrvLib.SetProgresBar(0, RecordCount);
            // No matching server rows ends the call with an empty string before anything local is
            // deleted.
            if (RecordCount == 0) return "";
            // A full refresh empties the local table first, and DeleteRecord empties it in either
            // mode. In changed-only mode DeleteRecord also clears FindSql below, so every server
            // row is inserted fresh.
            if (!SrvLib.DegisenAl) CeRunCommand("DELETE FROM " + TableName, null);
            // STOCKNAME is cut to 100 characters on the server; the replacement also matches any
            // column whose name contains STOCKNAME.
            FieldList = FieldList.Replace("STOCKNAME", "SUBSTRING(STOCKNAME,1,100) AS STOCKNAME");
            if (DeleteRecord) CeRunCommand("DELETE " + TableName, null);

            while (Position < RecordCount)
            {
                // Each page wraps the source in ROW_NUMBER over OrderFields and keeps rows
                // Position+1 to Position+PageSize. STOCKDEPOTREM is read from its table, the
                // transaction tables from their derived SQL, and every other table from its VE_
                // view. For STOCKPRICELOG the whole text is replaced with GetStockPriceLog.
                sSQL = "SELECT " + FieldList + " FROM (SELECT " + FieldList + ", ROW_NUMBER() OVER (ORDER BY " + OrderFields + ") as row FROM ";
                if (TableName == "STOCKDEPOTREM")
                    sSQL += TableName;
                else if (TableName == "STOCKTRANS")
                    sSQL += SourceTable;
                else if (TableName == "ACTTRANS")
                    sSQL += SourceTable;
                else
                    sSQL += "VE_" + TableName;
                sSQL += ServerTableWhere + ") a WHERE row > " + Position + " and row <= " + (Position + PageSize);
                if (TableName == "STOCKPRICELOG")
                    sSQL = GetStockPriceLog(ServerTableWhere, VSqlParam);
                // Position is advanced before the fetch, so the progress step below computes rows
                // done as Position - PageSize + r + 1. On the second 5000-row page, r = 0 gives
                // 5001.
                Position += PageSize;
                // OrderBy is appended after the page filter. STOCKBARCODES passes ORDER BY STOCKID
                // so that each stock's barcodes arrive together for the per-stock delete below.
                sSQL += " " + OrderBy;
                dtServer = SrvLib.GetDataTableForParams_(sSQL, VSqlParam);
                SrvLib.HafizaTemizle();

                if (!SrvLib.DegisenAl)
                {
                    // Full mode: the whole page goes to DoBulkCopy, which also stamps
                    // LAST_REFRESH_DATE.
                    DoBulkCopy(true, dtServer, TableName, KeyField, SrvLib.FieldToInt(dtLocal.Rows[0]["KAYIT_SAYISI"]) == 0);
                }
                else
                {
                    try
                    {
                        String FindSql = "";
                        String KeyWhere = "";
                        ArrayList RowParams, KeyParams;
                        Boolean RecordExists;
                        int LastStockId;

                        // Builds the key lookup, for example SELECT * FROM STOCK WHERE COMPANYID =
                        // @COMPANYID AND STOCKID = @STOCKID, and KeyWhere alone is reused as the
                        // UPDATE condition. A null KeyField, or DeleteRecord, leaves FindSql
                        // empty, so every row is inserted.
                        if (KeyField == null)
                            FindSql = "";
                        else
                        {
                            FindSql = "SELECT * FROM " + TableName + " WHERE ";
                            for (int k = 0; k < KeyField.Length; k++)
                            {
                                if (KeyWhere != "") KeyWhere += " AND ";
                                KeyWhere += KeyField[k] + " = @" + KeyField[k];
                            }
                            FindSql += KeyWhere;
                        }
                        if (DeleteRecord) FindSql = "";

                        // Both lists live for the whole page. CeAddParams updates a parameter in
                        // place by name, so KeyParams always holds the current row's key values
                        // without being cleared.
                        RowParams = new ArrayList();
                        KeyParams = new ArrayList();
                        LastStockId = 0;
                        for (int r = 0; r < dtServer.Rows.Count; r++)
                        {
                            // barcodes are replaced per stock
                            if (TableName == "STOCKBARCODES")
                            {
                                // When STOCKID changes, that stock's local barcodes are deleted
                                // and FindSql is emptied. FindSql stays empty for the rest of the
                                // page, so every barcode row after the first change is inserted
                                // without a lookup.
                                if (LastStockId != SrvLib.FieldToInt(dtServer.Rows[r]["STOCKID"]))
                                {
                                    FindSql = "";
                                    LastStockId = SrvLib.FieldToInt(dtServer.Rows[r]["STOCKID"]);
                                    CeRunCommand("DELETE " + TableName + " WHERE " + SrvLib.CompanyWhere() + " AND STOCKID = " + LastStockId, null);
                                }
                            }
                            RecordExists = false;
                            if (FindSql != "")
                            {
                                for (int k = 0; k < KeyField.Length; k++)
                                    CeAddParams(KeyParams, KeyField[k], dtServer.Rows[r][KeyField[k]]);
                                dtLocal = CeGetDataTableForParams(FindSql, KeyParams);
                                RecordExists = dtLocal.Rows.Count > 0;
                                if (RecordExists)
                                {
                                    // Only columns present on both sides are compared, each by
                                    // type: decimal and double through StrToFloat, Int32 through
                                    // StrToInt, DateTime through StrToDateTime, everything else as
                                    // text. A local 12.5 against a server 12.50 therefore counts
                                    // as equal. An empty server value always counts as a change
                                    // for numbers, but for dates it is never written. Each changed
                                    // value is stored in LocalRow and added to RowParams.
                                    DataRow LocalRow = dtLocal.Rows[0];
                                    RowParams.Clear();
                                    for (int c = 0; c < dtServer.Columns.Count; c++)
                                    {
                                        String ColumnName = dtServer.Columns[c].ColumnName;
                                        if (dtLocal.Columns.IndexOf(ColumnName) == -1)
                                            continue;
                                        String LocalValue = LocalRow[ColumnName].ToString();
                                        String ServerValue = dtServer.Rows[r][ColumnName].ToString();
                                        String DataType = dtServer.Columns[c].DataType.ToString();
                                        if (DataType == "System.Decimal" || DataType == "System.Double")
                                        {
                                            if (SrvLib.StrToFloat(LocalValue) != SrvLib.StrToFloat(ServerValue) || ServerValue == "")
                                            {
                                                LocalRow[ColumnName] = SrvLib.FieldToFloat(dtServer.Rows[r][ColumnName]);
                                                CeAddParams(RowParams, ColumnName, LocalRow[ColumnName]);
                                            }
                                        }
                                        else if (DataType == "System.Int32")
                                        {
                                            if (SrvLib.StrToInt(LocalValue) != SrvLib.StrToInt(ServerValue) || ServerValue == "")
                                            {
                                                LocalRow[ColumnName] = SrvLib.FieldToInt(dtServer.Rows[r][ColumnName]);
                                                CeAddParams(RowParams, ColumnName, LocalRow[ColumnName]);
                                            }
                                        }
                                        else if (DataType == "System.DateTime")
                                        {
                                            if (SrvLib.StrToDateTime(LocalValue) != SrvLib.StrToDateTime(ServerValue) || ServerValue == "")
                                            {
                                                if (ServerValue != "")
                                                {
                                                    LocalRow[ColumnName] = SrvLib.StrToDateTime(ServerValue);
                                                    CeAddParams(RowParams, ColumnName, LocalRow[ColumnName]);
                                                }
                                            }
                                        }
                                        else if (LocalValue != ServerValue)
                                        {
                                            LocalRow[ColumnName] = dtServer.Rows[r][ColumnName];
                                            CeAddParams(RowParams, ColumnName, LocalRow[ColumnName]);
                                        }
                                    }
                                    // An UPDATE runs only when something changed. The key
                                    // parameters are added so that KeyWhere's placeholders
                                    // resolve. CeUpdateTable puts every parameter into SET, so the
                                    // key columns are also assigned their own values.
                                    if (RowParams.Count > 0)
                                    {
                                        for (int k = 0; k < KeyParams.Count; k++)
                                        {
                                            SqlCeParameter KeyParam = (SqlCeParameter)KeyParams[k];
                                            CeAddParams(RowParams, KeyParam.ParameterName.Replace("@", ""), KeyParam.Value);
                                        }
                                        CeUpdateTable(TableName, RowParams, KeyWhere);
                                    }
                                }
                            }
                            // Insert path: the key values go first, then every non-empty shared
                            // column with the type from SrvLib.GetSqlType. Re-adding a key by name
                            // reuses its entry, so no column appears twice. Empty values, such as
                            // a DBNull whose text is empty, are left out of the INSERT.
                            if (!RecordExists)
                            {
                                RowParams.Clear();
                                dtLocal = CeGetDataTableForParams("SELECT * FROM " + TableName + " WHERE 0 = 1", null);
                                if (KeyField != null)
                                {
                                    for (int k = 0; k < KeyField.Length; k++)
                                        CeAddParams(RowParams, KeyField[k], dtServer.Rows[r][KeyField[k]]);
                                }
                                for (int c = 0; c < dtServer.Columns.Count; c++)
                                    if (dtLocal.Columns.IndexOf(dtServer.Columns[c].ColumnName) != -1)
                                        if (dtServer.Rows[r][dtServer.Columns[c].ColumnName].ToString() != "")
                                            CeAddParams(RowParams, dtServer.Columns[c].ColumnName, dtServer.Rows[r][dtServer.Columns[c].ColumnName], SrvLib.GetSqlType(dtServer.Columns[c]));
                                CeInsertTable(TableName, RowParams);
                            }
                            // Progress is reported on every 100th row of pages over 500 rows, on
                            // every 10th row of pages with 101-499 rows, on every row of pages
                            // under 100, and always on the last row. A page of exactly 100 or 500
                            // rows reports only at its last row.
                            int RowCount = dtServer.Rows.Count;
                            if ((RowCount > 500 && r % 100 == 0) || (RowCount < 500 && RowCount > 100 && r % 10 == 0) || RowCount < 100 || RowCount - 1 == r)
                            {
                                int Done = Position - PageSize + (r + 1);
                                SrvLib.ProgresBarStepRecord(Done + " / " + RecordCount, Done);
                                Application.DoEvents();
                            }
                        }
                        // The refresh stamp is written after each page, so a failure on a later
                        // page still leaves the stamp from the pages already applied.
                        RowParams.Clear();
                        CeAddParams(RowParams, "LAST_REFRESH_DATE", SrvLib.GetDate());
                        CeAddParams(RowParams, "NAME", TableName);
                        CeRunCommand("UPDATE CESYSTABLES SET LAST_REFRESH_DATE = @LAST_REFRESH_DATE WHERE NAME = @NAME", RowParams);
                        dtServer.Dispose();
                        dtLocal.Dispose();
                    }
                    catch (SqlCeException ex)
                    {
                        SrvLib.WriteLog("GetServerRecord1 > " + SrvLib.GetErrors(ex));
                        return TableName + " Alınamadı\n";
                    }
                    catch (Exception ex)
                    {
                        SrvLib.WriteLog("GetServerRecord2 : " + ex.Message);
                        return TableName + " Alınamadı\n";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("GetServerRecord3 : " + ex.Message);
            return TableName + " Alınamadı\n";
        }
        return "";
    }

    public String CeUpdateTable(String tblname, ArrayList SqlParams, String VWhere)
    {
        String sSQL = "";
        String LogValues = "";
        try
        {
            for (int i = 0; i < SqlParams.Count; i++)
            {
                SqlCeParameter prm = (SqlCeParameter)SqlParams[i];
                String FieldName = prm.ParameterName.Replace("@", "");
                LogValues += " " + FieldName + " = " + (FieldName.ToUpper().Contains("PASS") ? "***" : prm.Value.ToString());
                sSQL += FieldName + " = " + prm.ParameterName;
                if (i < SqlParams.Count - 1)
                    sSQL += ",";
            }
            sSQL = "UPDATE " + tblname + " SET " + sSQL + " WHERE " + VWhere;
            return CeRunCommand(sSQL, SqlParams);
        }
        catch (SqlCeException ex)
        {
            SrvLib.WriteLog("CeUpdateTableSql : " + LogValues + " > " + SrvLib.GetErrors(ex));
            throw new Exception(ex.Message);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("CeUpdateTable : " + LogValues + "-" + ex.Message);
            throw new Exception(ex.Message);
        }
    }

    public String CeInsertTable(String tblname, ArrayList SqlParams)
    {
        String FieldNames = "";
        String ParamNames = "";
        String LogValues = "";
        try
        {
            String sSQL;
            for (int i = 0; i < SqlParams.Count; i++)
            {
                SqlCeParameter prm = (SqlCeParameter)SqlParams[i];
                String FieldName = prm.ParameterName.Replace("@", "");
                LogValues += " " + FieldName + " = " + (FieldName.ToUpper().Contains("PASS") ? "***" : prm.Value.ToString());
                FieldNames += FieldName;
                ParamNames += prm.ParameterName;
                if (i < SqlParams.Count - 1)
                {
                    FieldNames += ",";
                    ParamNames += ",";
                }
            }
            FieldNames = "(" + FieldNames + ")";
            ParamNames = "(" + ParamNames + ")";
            sSQL = "INSERT INTO " + tblname + " " + FieldNames + " VALUES " + ParamNames;
            return CeRunCommand(sSQL, SqlParams);
        }
        catch (SqlException ex)
        {
            SrvLib.WriteLog("InsertTableSql : " + LogValues + "-" + ex.Message);
            throw new Exception(ex.Message);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("InsertTable : " + LogValues + "-" + ex.Message);
            throw new Exception(ex.Message);
        }
    }

    public DateTime GetLastRefreshDate(String VTableName)
    {
        DateTime LastRefreshDate = SrvLib.StrToDateTime("01.01.1900");
        if (dtPanelTabloChangeList == null)
            dtPanelTabloChangeList = CeGetDataTableForParams("SELECT NAME, MODIFY_DATE, LAST_REFRESH_DATE FROM CESYSTABLES ", null);
        for (int i = 0; i < dtPanelTabloChangeList.Rows.Count; i++)
            if (VTableName == dtPanelTabloChangeList.Rows[i]["name"].ToString())
            {
                LastRefreshDate = SrvLib.StrToDateTime(dtPanelTabloChangeList.Rows[i]["last_refresh_date"].ToString());
                break;
            }
        return LastRefreshDate;
    }

    /// <summary>
    /// Returns the latest CURRDATE on the server, used to fetch the most recent currency rates; any
    /// error gives the local current time instead.
    /// </summary>
    public DateTime GetLastCurrDate()
    {
        try
        {
            DataTable dt = SrvLib.GetDataTable_("SELECT MAX(CURRDATE) CURRDATE FROM GLBCURRTRANS");
            return SrvLib.StrToDateTime(dt.Rows[0]["CURRDATE"].ToString());
        }
        catch
        {
            return DateTime.Now;
        }
    }

    private static void PreLoadSqlCe()
    {
    }

    /// <summary>
    /// Posts one account movement for a receipt row and adds it to the account balance. Rows with
    /// STATUS 4 or 5, a zero Total, or a VRoot other than the eight checked roots are skipped. The
    /// root decides the TransType code and whether Total goes to Debit or Credit. The item number
    /// continues the series for the same company, period, account and TransDate. A PAYMENTTYPE 5001
    /// row gets a second movement with the sides swapped.
    /// </summary>
    public void CariHareketOlustur(DataRow dr, Int32 VRoot, Double Total)
    {
        if (dr["STATUS"].ToString() == "4") return;
        if (dr["STATUS"].ToString() == "5") return;
        if (Total == 0) return;
        // The & operators evaluate every comparison but give the same result as &&: the method
        // returns unless VRoot equals one of the listed RL members.
        if (!(VRoot == RL.MusteriSenetGiris_511) & !(VRoot == RL.MusteriCekGiris_503) & 
            !(VRoot == RL.SatisFatura_101) & !(VRoot == RL.SatisIadeFat_104) &
            !(VRoot == RL.SatinalmaFatura_201) &
            !(VRoot == RL.SatinalmaIadeFat_204) & !(VRoot == RL.NakitTahsilat_406) & 
            !(VRoot == RL.KrediKartiTahsilat_605 )
            ) return;
        lorvilioLib.ActTrans ActTrans_ = new lorvilioLib.ActTrans();
        ActTrans_.ActId = SrvLib.StrToInt(dr["ACTID"].ToString());
        ActTrans_.TransDate = SrvLib.GetDate();
        ActTrans_.TransType = 0;
        ActTrans_.Debit = 0;
        ActTrans_.Credit = 0;
        // RL.SatisFatura_101 and RL.SatinalmaIadeFat_204 post Total as Debit; the other checked
        // roots post it as Credit. For example, RL.SatisFatura_101 with Total 250 gives Debit 250,
        // Credit 0 and TransType 3522.
        if (VRoot == RL.SatisFatura_101)
        {
            ActTrans_.TransType = 3522;
            ActTrans_.Debit = Total;
        }
        else if (VRoot == RL.SatisIadeFat_104)
        {
            ActTrans_.TransType = 3522;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.SatinalmaFatura_201)
        {
            ActTrans_.TransType = 3522;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.SatinalmaIadeFat_204)
        {
            ActTrans_.TransType = 3522;
            ActTrans_.Debit = Total;
        }
        else if (VRoot == RL.KrediKartiTahsilat_605)
        {
            ActTrans_.TransType = 3572;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.NakitTahsilat_406)
        {
            ActTrans_.TransType = 3519;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.MusteriCekGiris_503)
        {
            ActTrans_.TransType = 3514;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.MusteriSenetGiris_511)
        {
            ActTrans_.TransType = 3533;
            ActTrans_.Credit = Total;
        }
        else if (VRoot == RL.BankaGelenHavale_602)
        {
            ActTrans_.TransType = 3511;
            ActTrans_.Credit = Total;
        }
        else
        {
            ActTrans_.TransType = 3501;
            ActTrans_.Credit = Total;
        }

        ArrayList SqlParams = new ArrayList();
        CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
        CeAddParams(SqlParams, "CPERIODID", SrvLib.Cperiodid);
        CeAddParams(SqlParams, "ACTID", ActTrans_.ActId);
        CeAddParams(SqlParams, "TRANSDATE", ActTrans_.TransDate);

        // Next ITEMNO for this account at this exact TransDate; the same SrvLib.GetDate() value is
        // used for the lookup and for the insert.
        dsTemp = CeGetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO FROM ACTTRANS " +
                        " WHERE COMPANYID = @COMPANYID " + 
                        " AND CPERIODID = @CPERIODID " + 
                        " AND ACTID = @ACTID"+
                        " AND TRANSDATE = @TRANSDATE", SqlParams);
        ActTrans_.ItemNo = SrvLib.StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
        ActTrans_.Description = dr["DESCRIPTION"].ToString();
        ActTrans_.EmployeeId = SrvLib.StrToInt(dr["EMPLOYEEID"].ToString());
        ActTrans_.CurrCode = SrvLib.SystemDoviz;
        ActTrans_.CurrDate = SrvLib.GetDate();
        ActTrans_.CurrExc = 1;
        // Only RL.SatisFatura_101, RL.SatisIadeFat_104, RL.SatinalmaFatura_201 and
        // RL.SatinalmaIadeFat_204 rows reach this assignment. The other checked roots leave
        // DepotId at its default, and their rows need no DEPOTID column.
        if (!(VRoot == RL.MusteriSenetGiris_511) & !(VRoot == RL.MusteriCekGiris_503) & !(VRoot == RL.NakitTahsilat_406) & !(VRoot == RL.KrediKartiTahsilat_605)) ActTrans_.DepotId = SrvLib.FieldToInt(dr["DEPOTID"]);
        ActTrans_.CurrDebit = ActTrans_.Debit;
        ActTrans_.CurrCredit = ActTrans_.Credit;
        // The row's own TRANSTYPE, not VRoot, becomes ROOT of the movement, with RECEIPTID as
        // ROOTID.
        ActTrans_.Root = SrvLib.FieldToInt(dr["TRANSTYPE"]);
        ActTrans_.RootId = SrvLib.FieldToInt(dr["RECEIPTID"]);
        ActTrans_.RootReceiptItemNo = 1;
        ActTrans_.RootReceiptNo = dr["RECEIPTNO"].ToString();
        CeAddActTrans(ActTrans_);
        // Trace for PAYMENTTYPE 5001 with a first movement of Debit 0 and Credit 500: ItemNo goes
        // up by 1, Debit takes 500, Credit takes the saved CurrDebit of 0, and the Curr fields
        // copy them, giving a mirror row. TransType is 3551 when BANKID is positive and 3519
        // otherwise, so such rows need a BANKID column. Each movement also runs UpdateAct, so the
        // pair nets to zero on the account.
        if (dr.Table.Columns.IndexOf("PAYMENTTYPE") > -1)
        {
            if (dr["PAYMENTTYPE"].ToString() == "5001") // senet
            {
                ActTrans_.ItemNo++;
                ActTrans_.Debit = ActTrans_.Credit;
                ActTrans_.Credit = ActTrans_.CurrDebit;
                ActTrans_.CurrDebit = ActTrans_.Debit;
                ActTrans_.CurrCredit = ActTrans_.Credit;
                if (SrvLib.FieldToInt(dr["BANKID"]) > 0) ActTrans_.TransType = 3551; else ActTrans_.TransType = 3519;
                CeAddActTrans(ActTrans_);
            }
        }
    }

    /// <summary>
    /// Adds a stock movement to the balances. It first adds QENTRY and QEXIT on STOCK, then
    /// recomputes QREM from the new totals, which is why the two UPDATEs run in this order. With a
    /// positive DepotId, the STOCKDEPOTREM BAKIYE for that depot grows by QENTRY - QEXIT. ok;0
    /// means no row existed, and one is inserted with that net: entry 10 and exit 0 in depot 3 with
    /// no row yet inserts BAKIYE 10. Errors are logged and swallowed, so the STOCKTRANS row already
    /// inserted stays.
    /// </summary>
    private void UpdateStock(lorvilioLib.StockTrans StockTrans_)
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
            CeAddParams(SqlParams, "STOCKID", StockTrans_.StockId);
            CeAddParams(SqlParams, "QENTRY", StockTrans_.QEntry);
            CeAddParams(SqlParams, "QEXIT", StockTrans_.QExit);
            CeAddParams(SqlParams, "DEPOTID", StockTrans_.DepotId);

            CeRunCommand("UPDATE STOCK " +
                " SET QENTRY = QENTRY + @QENTRY, QEXIT = QEXIT + @QEXIT " + 
                " WHERE COMPANYID = @COMPANYID AND STOCKID = @STOCKID", SqlParams);

            CeRunCommand("UPDATE STOCK " +
                " SET QREM = QENTRY - QEXIT " +                 
                " WHERE COMPANYID = @COMPANYID AND STOCKID = @STOCKID", SqlParams);


            // @StockID and @DepotID in the INSERT still bind to STOCKID and DEPOTID because
            // CeCreateCommand upper-cases the whole SQL text.
            if (StockTrans_.DepotId > 0)
                if (CeRunCommand("UPDATE STOCKDEPOTREM SET BAKIYE = BAKIYE + (@QENTRY - @QEXIT) " + 
                    " WHERE "+SrvLib.CompanyWhere()+" AND STOCKID = @STOCKID AND DEPOTID = @DEPOTID", SqlParams) == "ok;0")
                    CeRunCommand("INSERT INTO STOCKDEPOTREM (COMPANYID,STOCKID,DEPOTID,BAKIYE)" +
                    " VALUES(@COMPANYID , " +
                    " @StockID, @DepotID, @QENTRY - @QEXIT)", SqlParams);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("UpdateStock : " + ex.Message);
        }
    }

    /// <summary>
    /// Adds one movement's Debit and Credit to an ACT row and recomputes REMTOTAL, REMTYPE and
    /// REMTYPENAME. The sign is worked out from the values read before the update: DEBIT 100,
    /// CREDIT 40 and a new Credit 80 give 100 - 120 = -20, hence REMTYPE 551, REMTYPENAME A and
    /// REMTOTAL 20. A positive result gives 552 and B; zero gives 0 and an empty name. Errors are
    /// logged and swallowed.
    /// </summary>
    public void UpdateAct(lorvilioLib.ActTrans ActTrans_)
    {
        try
        {
            // Read before the UPDATE below, so the classification reflects the balance the update
            // will produce. A missing ACT row throws at Rows[0] and ends in the log.
            dsTemp = SrvLib.CeGetDataTable("SELECT DEBIT, CREDIT FROM ACT " +
                                           " WHERE " + SrvLib.CompanyWhere() + "" +
                                           " AND ACTID = " + ActTrans_.ActId + "");
            string REMTYPE = "0";
            string REMTYPENAME = "";
            if (SrvLib.FieldToFloat(dsTemp.Rows[0]["DEBIT"]) + ActTrans_.Debit - (SrvLib.FieldToFloat(dsTemp.Rows[0]["CREDIT"]) + ActTrans_.Credit) < 0)
            {
                REMTYPE = "551";
                REMTYPENAME = "A";
            }
            else if (SrvLib.FieldToFloat(dsTemp.Rows[0]["DEBIT"]) + ActTrans_.Debit - (SrvLib.FieldToFloat(dsTemp.Rows[0]["CREDIT"]) + ActTrans_.Credit) > 0)
            {
                REMTYPE = "552";
                REMTYPENAME = "B";
            }

            ArrayList SqlParams = new ArrayList();
            CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
            CeAddParams(SqlParams, "ACTID", ActTrans_.ActId);
            CeAddParams(SqlParams, "DEBIT", ActTrans_.Debit);
            CeAddParams(SqlParams, "CREDIT", ActTrans_.Credit);
            CeRunCommand("UPDATE ACT SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT " +
                    " WHERE COMPANYID = @COMPANYID AND ACTID = @ACTID", SqlParams);
            CeRunCommand("UPDATE ACT " +
                    " SET REMTOTAL = ABS(DEBIT - CREDIT), " +
                    "    REMTYPE = " + REMTYPE + ", " +
                    "    REMTYPENAME = '" + REMTYPENAME + "'" +
                    " WHERE COMPANYID = @COMPANYID AND ACTID = @ACTID", SqlParams);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("UpdateAct : " + ex.Message);
        }
    }

    /// <summary>
    /// Inserts the ACTTRANS row with TRANSCODE SysMondCe and then applies it with UpdateAct. A
    /// failed insert throws from CeInsertTable, so the balance is not touched.
    /// </summary>
    private void CeAddActTrans(lorvilioLib.ActTrans ActTrans_)
    {
        ArrayList SqlParams = new ArrayList();
        CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
        CeAddParams(SqlParams, "CPERIODID", SrvLib.Cperiodid);
        CeAddParams(SqlParams, "ACTID", ActTrans_.ActId);
        CeAddParams(SqlParams, "TRANSDATE", ActTrans_.TransDate);
        CeAddParams(SqlParams, "ITEMNO", ActTrans_.ItemNo);
        CeAddParams(SqlParams, "DESCRIPTION", ActTrans_.Description);
        CeAddParams(SqlParams, "ROOT", ActTrans_.Root);
        CeAddParams(SqlParams, "ROOTID", ActTrans_.RootId);
        CeAddParams(SqlParams, "TRANSCODE", "SysMondCe");
        CeAddParams(SqlParams, "ROOTRECEIPTNO", ActTrans_.RootReceiptNo);
        CeAddParams(SqlParams, "ROOTRECEIPTITEMNO", ActTrans_.RootReceiptItemNo);
        CeAddParams(SqlParams, "DEBIT", ActTrans_.Debit);
        CeAddParams(SqlParams, "CREDIT", ActTrans_.Credit);
        CeInsertTable("ACTTRANS", SqlParams);
        UpdateAct(ActTrans_);
    }

    /// <summary>
    /// Posts the stock movements for one receipt item. VRoot RL.SatisSiparis_103 or
    /// RL.SatinalmaSip_203 posts nothing. For the listed roots, entry or exit is fixed by the root,
    /// while RL.StokTransfer_304 and other roots keep the caller's Giris. The receipt tables come
    /// from TRANSROOT.MASTERTABLE and its ITEM counterpart. Each joined row gives one STOCKTRANS
    /// row, or one per lot found in STOCKLOTSTRANS, and CeAddStockTrans applies each to the
    /// balances.
    /// </summary>
    public void StokHareketOlustur(Int32 VRoot, Int32 VRootId, Int32 VRootItemNo, Boolean Giris)
    {
        if (VRoot == RL.SatisSiparis_103 || VRoot == RL.SatinalmaSip_203) return;
        if (!(VRoot == RL.StokTransfer_304))
        {
            if (VRoot == RL.SatisFatura_101 || VRoot == RL.StokCikis_303 || VRoot == RL.SatisIrsaliye_102 || VRoot == RL.SatinalmaIadeFat_204)
                Giris = false;
            else if (VRoot == RL.SatinalmaFatura_201 || VRoot == RL.StokGiris_302 || VRoot == RL.SatinalmaIrs_202 || VRoot == RL.SatisIadeFat_104)
                Giris = true;
        }
        if (VRoot == RL.SatisFatura_101 || VRoot == RL.StokCikis_303)
            Giris = false;
        else if (VRoot == RL.SatinalmaFatura_201 || VRoot == RL.StokGiris_302)
            Giris = true;
        else if (VRoot == RL.SatisIadeFat_104)
            Giris = true;
        else if (VRoot == RL.SatinalmaIadeFat_204)
            Giris = false;

        DataRow dr;
        string MASTERTABLE, RECEIPTITEM;
        string extend = "";
        dsTemp = CeGetDataTable("SELECT MASTERTABLE FROM TRANSROOT WHERE ROOT = " + VRoot);
        // VRoot needs a TRANSROOT row; with none, Rows[0] throws. A MASTERTABLE of INVOICE makes
        // the item table INVOICEITEM.
        MASTERTABLE = dsTemp.Rows[0]["MASTERTABLE"].ToString();
        RECEIPTITEM = MASTERTABLE + "ITEM";
        // Transfers read both depots and the item PRICE; other roots read DEPOTID and NETPRICE.
        if (VRoot == RL.StokTransfer_304)
            extend = ", B.DEPOTIDENTRY, B.DEPOTIDEXIT";
        else
            extend = ", B.DEPOTID, B.NETPRICE";

        dsTemp = CeGetDataTable("SELECT A.RECEIPTID, A.RECEIPTNO, A.ACTID, B.STOCKID, B.QUANTITY, B.TOTAL, B.DESCRIPTION, A.EMPLOYEEID, B.PRICE, A.STATUS " + extend +
            " FROM " + MASTERTABLE + " A, " + RECEIPTITEM + " B " +
            " WHERE A.COMPANYID = B.COMPANYID " +
            " AND A.CPERIODID = B.CPERIODID" +
            " AND A.RECEIPTID = B.RECEIPTID" +
            " AND A.COMPANYID = " + SrvLib.Companyid +
            " AND A.CPERIODID = " + SrvLib.Cperiodid +
            " AND A.TRANSTYPE = " + VRoot +
            " AND A.RECEIPTID = " + VRootId +
            " AND B.ITEMNO = " + VRootItemNo);
        for (int i = 0; i < dsTemp.Rows.Count; i++)
        {
            // A row with STATUS 4 ends the method without posting it.
            if (dsTemp.Rows[i]["STATUS"].ToString() == "4")
                return;
            dr = dsTemp.Rows[i];
            lorvilioLib.StockTrans StockTrans_ = new lorvilioLib.StockTrans();
            StockTrans_.StockId = SrvLib.StrToInt(dr["STOCKID"].ToString());
            StockTrans_.ActId = SrvLib.StrToInt(dr["ACTID"].ToString());
            StockTrans_.TransDate = SrvLib.GetDate();

            ArrayList SqlParams = new ArrayList();
            CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
            CeAddParams(SqlParams, "CPERIODID", SrvLib.Cperiodid);
            CeAddParams(SqlParams, "STOCKID", StockTrans_.StockId);
            CeAddParams(SqlParams, "TRANSDATE", StockTrans_.TransDate);
            dsTemp = CeGetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO FROM STOCKTRANS " +
                            " WHERE COMPANYID = @COMPANYID " + 
                            " AND CPERIODID = @CPERIODID " +
                            " AND STOCKID = @STOCKID"+
                            " AND TRANSDATE = @TRANSDATE", SqlParams);
            StockTrans_.ItemNo = SrvLib.StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
            StockTrans_.TransType = 0;
            StockTrans_.Debit = 0;
            StockTrans_.Credit = 0;
            StockTrans_.QEntry = 0;
            StockTrans_.QExit = 0;
            StockTrans_.Description = dr["DESCRIPTION"].ToString();
            StockTrans_.EmployeeId = SrvLib.StrToInt(dr["EMPLOYEEID"].ToString());

            StockTrans_.Root = VRoot;
            StockTrans_.RootId = SrvLib.StrToInt(dr["RECEIPTID"].ToString());
            StockTrans_.RootReceiptNo = dr["RECEIPTNO"].ToString();
            StockTrans_.RootReceiptItemNo = 1;

            // For RL.StokTransfer_304, Giris picks DEPOTIDENTRY or DEPOTIDEXIT, so one call books
            // one side of a transfer.
            if (VRoot == RL.StokTransfer_304 & Giris)
                StockTrans_.DepotId = SrvLib.StrToInt(dr["DEPOTIDENTRY"].ToString());
            else if (VRoot == RL.StokTransfer_304 & !Giris)
                StockTrans_.DepotId = SrvLib.StrToInt(dr["DEPOTIDEXIT"].ToString());
            else
                StockTrans_.DepotId = SrvLib.StrToInt(dr["DEPOTID"].ToString());
            if (VRoot == RL.StokTransfer_304)
                StockTrans_.Price = SrvLib.StrToFloat(dr["PRICE"].ToString());
            else
                StockTrans_.Price = SrvLib.StrToFloat(dr["NETPRICE"].ToString());
            // Example: NETPRICE 2.5 and QUANTITY 4 give Total 10. With Giris true that becomes
            // QEntry 4 and Debit 10; otherwise QExit 4 and Credit 10.
            StockTrans_.Total = StockTrans_.Price * SrvLib.StrToFloat(dr["QUANTITY"].ToString());
            StockTrans_.CurrPrice = StockTrans_.Price;
            StockTrans_.CurrCode = SrvLib.SystemDoviz;
            StockTrans_.CurrExc = 1;
            StockTrans_.CurrDate = SrvLib.GetDate();
            StockTrans_.StockLotsId = 0;
            if (Giris)
            {
                StockTrans_.TransType = 3549;
                StockTrans_.QEntry = SrvLib.StrToFloat(dr["QUANTITY"].ToString());
                StockTrans_.Debit = StockTrans_.QEntry * StockTrans_.Price;
            }
            else
            {
                StockTrans_.TransType = 3550;
                StockTrans_.QExit = SrvLib.StrToFloat(dr["QUANTITY"].ToString());
                StockTrans_.Credit = StockTrans_.QExit * StockTrans_.Price;
            }
            StockTrans_.CurrTotal = StockTrans_.Debit + StockTrans_.Credit;
            // Lot rows are matched on company, root, receipt id, and UNITIDTRANS equal to the
            // item's STOCKID. Each lot replaces the quantity and its Debit or Credit, is posted,
            // and bumps ItemNo. The item quantity itself is posted only when no lot row exists.
            DataTable dtLot = CeGetDataTable("SELECT STOCKLOTSID, QUANTITY FROM STOCKLOTSTRANS WHERE " + SrvLib.CompanyWhere() + " AND ROOT = " + VRoot + " AND ROOTID = " + VRootId + " AND UNITIDTRANS = " + dr["STOCKID"]);
            for (int dl = 0; dl < dtLot.Rows.Count; dl++)
            {
                dr = dtLot.Rows[dl];
                StockTrans_.StockLotsId = SrvLib.StrToInt(dr["STOCKLOTSID"].ToString());
                if (Giris)
                {
                    StockTrans_.TransType = 3549;
                    StockTrans_.QEntry = SrvLib.StrToFloat(dr["QUANTITY"].ToString());
                    StockTrans_.Debit = StockTrans_.QEntry * StockTrans_.Price;
                }
                else
                {
                    StockTrans_.TransType = 3550;
                    StockTrans_.QExit = SrvLib.StrToFloat(dr["QUANTITY"].ToString());
                    StockTrans_.Credit = StockTrans_.QExit * StockTrans_.Price;
                }
                StockTrans_.CurrTotal = StockTrans_.Debit + StockTrans_.Credit;
                CeAddStockTrans(StockTrans_);
                StockTrans_.ItemNo++;
            }
            if (dtLot.Rows.Count == 0) CeAddStockTrans(StockTrans_);
        }
    }

    /// <summary>
    /// Inserts the STOCKTRANS row with TRANSCODE SysMondCe and DESCRIPTION cut to its first 50
    /// characters, then applies it with UpdateStock. A failed insert throws before the balances
    /// change.
    /// </summary>
    private void CeAddStockTrans(lorvilioLib.StockTrans StockTrans_)
    {
        ArrayList SqlParams = new ArrayList();
        CeAddParams(SqlParams, "COMPANYID", SrvLib.Companyid);
        CeAddParams(SqlParams, "CPERIODID", SrvLib.Cperiodid);
        CeAddParams(SqlParams, "STOCKID", StockTrans_.StockId);
        CeAddParams(SqlParams, "TRANSDATE", StockTrans_.TransDate);
        CeAddParams(SqlParams, "ITEMNO", StockTrans_.ItemNo);
        if (StockTrans_.Description.Length > 50) 
            CeAddParams(SqlParams, "DESCRIPTION", StockTrans_.Description.Substring(0, 50)); else
            CeAddParams(SqlParams, "DESCRIPTION", StockTrans_.Description);
        CeAddParams(SqlParams, "ROOT", StockTrans_.Root);
        CeAddParams(SqlParams, "ROOTID", StockTrans_.RootId);
        CeAddParams(SqlParams, "TRANSCODE", "SysMondCe");
        CeAddParams(SqlParams, "ROOTRECEIPTNO", StockTrans_.RootReceiptNo);
        CeAddParams(SqlParams, "ROOTRECEIPTITEMNO", StockTrans_.RootReceiptItemNo);
        CeAddParams(SqlParams, "DEPOTID", StockTrans_.DepotId);
        CeAddParams(SqlParams, "QEXIT", StockTrans_.QExit);
        CeAddParams(SqlParams, "QENTRY", StockTrans_.QEntry);
        CeAddParams(SqlParams, "PRICE", StockTrans_.Price);
        CeAddParams(SqlParams, "TOTAL", StockTrans_.Total);     
        CeInsertTable("STOCKTRANS", SqlParams);
        UpdateStock(StockTrans_);
    }

    /// <summary>
    /// Refreshes the whole local database in two passes. First it lists the server tables named in
    /// CeTableList. Each one missing from CESYSTABLES, or with a different MODIFY_DATE, gets its
    /// CESYSTABLES row written and its local schema extended by CeCreateTable. Then it pulls tables
    /// through GetServerRecord in a fixed order, most filtered to rows edited since their last
    /// refresh. The flags add general definitions, force full STOCK or ACT pulls, pull transactions
    /// for the hz window, or pull depot balances.
    /// </summary>
    public Boolean CeTabloGuncelle(Boolean VStokBakiye, Boolean VCariBakiye, Boolean VStokHareket, Boolean VCariHareket, lorvilioLib.HareketZamanlari hz, Boolean VDepoBakiye, Boolean VGenelTanimlar, Boolean VKabulOlmamisTransfer)                     
    {
        try
        {
            SrvLib.ProgresBarStep("Veritabanı Oluşturuluyor");
            String TableList = "";
            foreach (String[] ItemArray in CeTableList)
            {
                if (TableList != "") TableList += ",";
                // Builds the quoted IN list, for example 'COMPANY','CSRECEIPT','CSRECEIPTITEM'.
                TableList += "'"+ItemArray[0]+"'";
            }
            DataTable dtServer = SrvLib.GetDataTable_("select NAME, MODIFY_DATE from sys.tables" + //MSSQL
                                                 " WHERE NAME IN ("+TableList+")"+
                                                 " UNION select name, crdate from sysobjects where name = 'STOCKDEPOTREM'");
            dtPanelTabloChangeList = CeGetDataTableForParams("SELECT NAME, MODIFY_DATE, LAST_REFRESH_DATE FROM CESYSTABLES ", null);
            Boolean FindTable = false;
            Boolean Modify = false;
            String TableName = "";
            String Descriptions = "";
            String[] KeyFields;
            ArrayList SqlParams = new ArrayList();
            for (int i = 0; i < dtServer.Rows.Count; i++)
            {
                TableName = dtServer.Rows[i]["name"].ToString();
                FindTable = false; 
                Modify = false;                
                if(dtPanelTabloChangeList !=null)
                {
                    for (int ii = 0; ii < dtPanelTabloChangeList.Rows.Count; ii++)
                    {
                        FindTable = TableName == dtPanelTabloChangeList.Rows[ii]["name"].ToString();
                        if (FindTable)
                        {
                            // Dates are compared as text, so any difference in their string form
                            // marks the table as modified.
                            Modify = (dtServer.Rows[i]["MODIFY_DATE"].ToString() != dtPanelTabloChangeList.Rows[ii]["MODIFY_DATE"].ToString());
                            break;
                        }
                    }
                }
                if (!FindTable || Modify)
                {
                    SqlParams.Clear();
                    CeAddParams(SqlParams, "NAME", TableName);
                    CeAddParams(SqlParams, "MODIFY_DATE", SrvLib.StrToDateTime(dtServer.Rows[i]["MODIFY_DATE"].ToString()));
                    // An existing row is updated with the new MODIFY_DATE; a new one is inserted
                    // with NAME and MODIFY_DATE only.
                    if (FindTable)
                        CeUpdateTable("CESYSTABLES", SqlParams, "NAME = '" + TableName + "'");
                    else
                        CeInsertTable("CESYSTABLES", SqlParams);
                    // The first CeTableList entry with this name decides the column set: one
                    // element means all server columns, more means only the listed ones, read from
                    // the VE_ view.
                    foreach (String[] oSqlCreateTable in CeTableList)
                    {                        
                        if (TableName == oSqlCreateTable[0])
                        {
                            if (oSqlCreateTable.Length == 1)
                                CeCreateTable(TableName, null);
                            else
                                CeCreateTable(TableName, oSqlCreateTable);
                            break;
                        }
                    }
                }
            }
            // General definitions are pulled only with VGenelTanimlar. The CESYSTABLES cache is
            // reloaded first, so the 01.01.1900 dates written by AddColumn during the schema pass
            // take effect here.
            if (VGenelTanimlar)
            {
                //===UPSYSPARAM
                dtPanelTabloChangeList = CeGetDataTableForParams("SELECT NAME, MODIFY_DATE, LAST_REFRESH_DATE FROM CESYSTABLES ", null);
                SrvLib.ProgresBarStep("Parametreler Alınıyor.");

                // UPSYSPARAM rows are keyed by company, period and parameter name, and limited to
                // the RECEIPT_ and STOCKPRICETYPE_ families, two parameter ids and a fixed list of
                // names.
                KeyFields = new String[3] { "COMPANYID", "CPERIODID", "PARAMNAME" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblUPSYSPARAM[0]));
                Descriptions += GetServerRecord(tblUPSYSPARAM[0], KeyFields, tblUPSYSPARAM, false, " WHERE " + SrvLib.CompPeriodWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE "+
                    " AND (PARAMNAME LIKE 'RECEIPT_%' OR PARAMNAME LIKE 'STOCKPRICETYPE_%' OR UPSYSPARAMID = 71 OR UPSYSPARAMID = 74" +
                    " OR PARAMNAME IN ('YESNO_NITELIKHAR','MALIYETTIPI_306','YESNO_FIYATTIPKULLAN','BARKODMIKTARBOLENI','BARKODBASLANGICIMIKTARLI','STOKMIKTARKONTROL_SMK')) ", SqlParams);

                SrvLib.ProgresBarStep("Şirket Tanımları Alınıyor.");
                KeyFields = new String[1] { "COMPANYID" };
                SqlParams.Clear();
                // COMPANY has DeleteRecord set and no WHERE, so the local copy is replaced by
                // every server company on each run.
                Descriptions += GetServerRecord(tblCOMPANY[0], KeyFields, tblCOMPANY, true, "", SqlParams);
                
                SrvLib.ProgresBarStep("Personel Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "EMPLOYEEID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblEMPLOYEE[0]));
                Descriptions += GetServerRecord(tblEMPLOYEE[0], KeyFields, tblEMPLOYEE, false, " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE", SqlParams);

                SrvLib.ProgresBarStep("Elterminali Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "ELTERMINALIID" };
                Descriptions += GetServerRecord(tblELTERMINALI[0], KeyFields, tblELTERMINALI, true, " WHERE " + SrvLib.CompanyWhere(), SqlParams);

                SrvLib.ProgresBarStep("Şube Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "SUBEID" };
                SqlParams.Clear();
                Descriptions += GetServerRecord(tblSUBE[0], KeyFields, tblSUBE, false, " WHERE " + SrvLib.CompanyWhere(), SqlParams);

                SrvLib.ProgresBarStep("Şube Kart Tanımları Alınıyor.");
                KeyFields = new String[4] { "COMPANYID", "SUBEID", "ROOT", "CARDID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSUBECARDS[0]));
                Descriptions += GetServerRecord(tblSUBECARDS[0], KeyFields, tblSUBECARDS, false, " WHERE " + SrvLib.CompanyWhere()
                    + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE" , SqlParams);

                SrvLib.ProgresBarStep("Şube Kullanıcıları Alınıyor.");
                KeyFields = new String[3] { "COMPANYID", "SUBEID", "ITEMNO" };
                Descriptions += GetServerRecord(tblSUBEUSERS[0], KeyFields, tblSUBEUSERS, false, " WHERE " + SrvLib.CompanyWhere(), null);
            }
            // STOCK is pulled for active, non-matrix cards with an empty SPECCODE9 and the
            // STOCK.SQL fragment. VStokBakiye uses 01.01.1900 so every such card is read again;
            // otherwise only cards edited since the last refresh are read.
            SrvLib.ProgresBarStep("Stok Kartları Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "STOCKID" };
            SqlParams.Clear();
            if (VStokBakiye)
                SrvLib.AddParams_(SqlParams, "EDITDATE", SrvLib.StrToDateTime("01.01.1900"));
            else
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCK[0]));
            Descriptions += GetServerRecord(tblSTOCK[0], KeyFields, tblSTOCK, false, " WHERE "+SrvLib.CompanyWhere()+" AND ISNULL(SPECCODE9,'')='' AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE"+
                " AND STATUS=2" +//aktif ürünler
                " AND ISNULL(MATRIX,0)=0" +
                SQLDosyaVarmi("STOCK"), SqlParams);
            
            // Barcodes are limited to stocks edited since the barcode table's last refresh. This
            // call uses the OrderBy overload so that ORDER BY STOCKID reaches the page query.
            SrvLib.ProgresBarStep("Stok Barkodları Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "BARCODE" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKBARCODES[0]));
            Descriptions += GetServerRecord(tblSTOCKBARCODES[0], KeyFields, tblSTOCKBARCODES, false,
                " WHERE " + SrvLib.CompanyWhere() + "" +
                SQLDosyaVarmi("STOCKBARCODES") +
                " AND STOCKID IN (SELECT A.STOCKID FROM STOCK A WHERE A.COMPANYID = " + SrvLib.Companyid +
                ""+ SQLDosyaVarmi("STOCK") +" AND ISNULL(SPECCODE9,'')=''" +
                " AND ISNULL(A.EDITDATE, '01.01.1900') >= @EDITDATE" +
                " AND STATUS=2)", " ORDER BY STOCKID", SqlParams, lorvilioLib.HareketZamanlari.Tumu);
            // STOCKPRICE follows STOCK's filters through an IN subquery over stocks edited since
            // the price table's last refresh.
            SrvLib.ProgresBarStep("Stok Fiyatları Alınıyor.");
            KeyFields = new String[4] { "COMPANYID", "STOCKID", "GRADEID", "STOCKPRICETYPEID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKPRICE[0]));
            Descriptions += GetServerRecord(tblSTOCKPRICE[0], KeyFields, tblSTOCKPRICE, false,
                " WHERE " + SrvLib.CompanyWhere() + "" +
                SQLDosyaVarmi("STOCKPRICE") +
                " AND STOCKID IN (SELECT A.STOCKID FROM STOCK A WHERE A.COMPANYID = " + SrvLib.Companyid + "" +
                SQLDosyaVarmi("STOCK") + " AND ISNULL(SPECCODE9,'')=''" +
                " AND ISNULL(A.EDITDATE, '01.01.1900') >= @EDITDATE) ", SqlParams);
            
            // GetServerRecord replaces STOCKPRICELOG's query with GetStockPriceLog, which appends
            // this WHERE, minus its company clause, inside its grouping subquery.
            SrvLib.ProgresBarStep("Stok Fiyat Eski Kayıtları Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "STOCKID", "STOCKPRICETYPEID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKPRICELOG[0]));
            Descriptions += GetServerRecord(tblSTOCKPRICELOG[0], KeyFields, tblSTOCKPRICELOG, false, " WHERE " + SrvLib.CompanyWhere() + " AND  ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);
            
            SrvLib.ProgresBarStep("Stok Resimler Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "STOCKID", "ITEMNO" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKPICTURE[0]));
            Descriptions += GetServerRecord(tblSTOCKPICTURE[0], KeyFields, tblSTOCKPICTURE, false,
                " WHERE " + SrvLib.CompanyWhere() + "" +
                " AND STOCKID IN (SELECT A.STOCKID FROM STOCK A WHERE A.COMPANYID = " + SrvLib.Companyid + "" +
                " AND ISNULL(A.EDITDATE, '01.01.1900') >= @EDITDATE) ", SqlParams);
            
            SrvLib.ProgresBarStep("Personel Resimler Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "EMPLOYEEID", "ITEMNO" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKPICTURE[0]));
            Descriptions += GetServerRecord(tblEMPLOYEEPICTURE[0], KeyFields, tblEMPLOYEEPICTURE, false,
                " WHERE " + SrvLib.CompanyWhere() + "" +
                " AND EMPLOYEEID IN (SELECT A.EMPLOYEEID FROM EMPLOYEEPICTURE A WHERE A.COMPANYID = " + SrvLib.Companyid + "" +
                " AND ISNULL(A.EDITDATE, '01.01.1900') >= @EDITDATE) ", SqlParams);
           
            SrvLib.ProgresBarStep("Stok Kampanya Fiyatları Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "ACTSTOCKPRICEID" };
            SqlParams.Clear();            
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblACTSTOCKPRICE[0]));
            Descriptions += GetServerRecord(tblACTSTOCKPRICE[0], KeyFields, tblACTSTOCKPRICE, false, " WHERE " + SrvLib.CompanyWhere() + " AND  ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);
            
            SrvLib.ProgresBarStep("Stok Kampanya Fiyatları Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "ACTSTOCKPRICEID", "ITEMNO" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblACTSTOCKPRICEITEM[0]));
            Descriptions += GetServerRecord(tblACTSTOCKPRICEITEM[0], KeyFields, tblACTSTOCKPRICEITEM, false, " WHERE " + SrvLib.CompanyWhere() + " AND  ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);
            
            KeyFields = new String[2] { "COMPANYID", "STOCKPRICETYPEID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKPRICETYPE[0]));
            Descriptions += GetServerRecord(tblSTOCKPRICETYPE[0], KeyFields, tblSTOCKPRICETYPE, false, " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

            KeyFields = new String[4] { "COMPANYID", "ITEMNO", "ROOT", "ROOTFIELD" };
            SrvLib.ProgresBarStep("Grup Kodu Tanımları Alınıyor..");
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblGLBSPECDEF[0]));
            Descriptions += GetServerRecord(tblGLBSPECDEF[0], KeyFields, tblGLBSPECDEF, false, " WHERE " + SrvLib.CompanyWhere() + SQLDosyaVarmi("GBLSPECDEF") + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("Port Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPORT", "SUBEID" };
                Descriptions += GetServerRecord(tblCOMPORTLIST[0], KeyFields, tblCOMPORTLIST, false, "", null);

                SrvLib.ProgresBarStep("Etiket Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "LABELNO" };
                Descriptions += GetServerRecord(tblLABELPRINT[0], KeyFields, tblLABELPRINT, false, "", null);
            }

            // ACT uses 01.01.1900 when VCariBakiye is set, otherwise its last refresh date, and
            // keeps STATUS 2 accounts with the ACT.SQL fragment.
            SrvLib.ProgresBarStep("Cari Kartlar Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "ACTID" };
            if (VCariBakiye)
                SrvLib.AddParams_(SqlParams, "EDITDATE", SrvLib.StrToDateTime("01.01.1900"));
            else
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblACT[0]));
            Descriptions += GetServerRecord(tblACT[0], KeyFields, tblACT, false, " WHERE " + SrvLib.CompanyWhere() + "" +
                SQLDosyaVarmi("ACT") +
                " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE" +
                " AND STATUS=2", SqlParams);

            SrvLib.ProgresBarStep("Gider Kartları Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "EXPREVID" };
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblEXPREV[0]));
            Descriptions += GetServerRecord(tblEXPREV[0], KeyFields, tblEXPREV, false, " WHERE " + SrvLib.CompanyWhere() + "" +
                "AND GROUPCODE='' AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE AND STATUS=2", SqlParams);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("İşlem Açıklamaları Alınıyor.");
                KeyFields = new String[1] { "ROOT" };
                SqlParams.Clear();
                Descriptions += GetServerRecord(tblTRANSROOT[0], KeyFields, tblTRANSROOT, true, "", SqlParams);
            }

            // Transactions are pulled with DeleteRecord set, so the local ACTTRANS is emptied and
            // rebuilt for the hz window from the source GetActTransSql supplies, summary rows
            // included.
            if (VCariHareket)
            {
                SrvLib.ProgresBarStep("Cari Hareketleri Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "CPERIODID" };
                SqlParams.Clear();
                Descriptions += GetServerRecord(tblACTTRANS[0], KeyFields, tblACTTRANS, true, " WHERE " + SrvLib.CompPeriodWhere(), SqlParams, hz);
            }
            // STOCKTRANS is rebuilt the same way, from GetStockTransSql with its
            // SrvLib.UserDepotId filter.
            if (VStokHareket)
            {
                SrvLib.ProgresBarStep("Stok Hareketleri Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "CPERIODID" };
                SqlParams.Clear();
                Descriptions += GetServerRecord(tblSTOCKTRANS[0], KeyFields, tblSTOCKTRANS, true, " WHERE " + SrvLib.CompPeriodWhere(), SqlParams, hz);
            }
            SrvLib.ProgresBarStep("Evrak Tipleri Alınıyor.");
            KeyFields = new String[2] { "COMPANYID", "DOCUMENTTYPEID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblDOCUMENTTYPE[0]));
            Descriptions += GetServerRecord(tblDOCUMENTTYPE[0], KeyFields, tblDOCUMENTTYPE, false, " WHERE " + SrvLib.CompanyWhere() + "" +
                SQLDosyaVarmi("DOCUMENTTYPE") +
                " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

            SrvLib.ProgresBarStep("Evrak Yetkileri Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "DOCUMENTTYPEID", "USERID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblDOCUMENTTYPE[0]));
            Descriptions += GetServerRecord(tblDOCUMENTTYPEACCESS[0], KeyFields, tblDOCUMENTTYPEACCESS, false, " WHERE " + SrvLib.CompanyWhere() + 
                " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("Kullanıcı Öndeğerleri Alınıyor.");
                KeyFields = new String[3] { "COMPANYID", "USERID", "FORMID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblUSERDEFAULT[0]));
                Descriptions += GetServerRecord(tblUSERDEFAULT[0], KeyFields, tblUSERDEFAULT, false, " WHERE " + SrvLib.CompanyWhere() +
                    " AND DOCUMENTTYPEID IN (SELECT DOCUMENTTYPEID FROM DOCUMENTTYPE" +
                    " WHERE " + SrvLib.CompanyWhere() + "AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE )", SqlParams);
            }
            SrvLib.ProgresBarStep("Ziyaret Listesi Oluşturuluyor.");
            KeyFields = new String[3] { "COMPANYID", "ACTID", "ITEMNO" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblACTVISIT[0]));
            Descriptions += GetServerRecord(tblACTVISIT[0], KeyFields, tblACTVISIT, false, " WHERE " + SrvLib.CompanyWhere() +
                " AND ACTID IN (SELECT ACTID FROM ACT WHERE COMPANYID = " + SrvLib.Companyid  +
                SQLDosyaVarmi("ACT") +
                " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE) ", SqlParams);
          
            SrvLib.ProgresBarStep("Notlar Alınıyor");
            KeyFields = new String[3] { "COMPANYID","CPERIODID","NOTESID"};
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblNOTES[0]));
            Descriptions += GetServerRecord(tblNOTES[0], KeyFields, tblNOTES, true, " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE AND "+
                " NOTESID IN(SELECT NOTEID "+ 
                " FROM ACT WHERE "+SrvLib.CompanyWhere()+")", SqlParams);
           
            SrvLib.ProgresBarStep("Adres Bilgileri Alınıyor");
            KeyFields = new String[3] { "COMPANYID", "CARDID", "GLBADDRESSID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblGLBADDRESS[0]));
            Descriptions += GetServerRecord(tblGLBADDRESS[0], KeyFields, tblGLBADDRESS, false, " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE AND CARDID IN (SELECT ACTID FROM ACT WHERE COMPANYID = " + SrvLib.Companyid +
                SQLDosyaVarmi("ACT") + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE)", SqlParams);

            SrvLib.ProgresBarStep("Form Açılış Sorgu Alanları Alınıyor");
            KeyFields = new String[1] { "COMPANYID" };
            // MASTERQUERY and its items are pulled with a null KeyField and DeleteRecord set, so
            // both are cleared and every matching row is inserted.
            Descriptions += GetServerRecord(tblMASTERQUERY[0], null, tblMASTERQUERY, true, " WHERE " + SrvLib.CompanyWhere() + " AND FORMNAME='301' ", null);
            Descriptions += GetServerRecord(tblMASTERQUERYITEM[0], null, tblMASTERQUERYITEM, true, " WHERE MASTERQUERYID IN (SELECT MASTERQUERYID FROM MASTERQUERY WHERE FORMNAME = '301' AND STARTRUN = 1 AND "+SrvLib.CompanyWhere()+" ) AND ALANADI = 'SPECCODE10' ", null);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("Depo Tanımlar Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "DEPOTID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblDEPOT[0]));
                Descriptions += GetServerRecord(tblDEPOT[0], KeyFields, tblDEPOT, false, " WHERE " + SrvLib.CompanyWhere() +
                    " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);
            }
            SrvLib.ProgresBarStep("Kullanıcı Yetkileri Alınıyor.");
            KeyFields = new String[1] { "USERID" };
            SqlParams.Clear();
            // AUTUSERS passes a null WHERE. String concatenation treats null as empty, so the
            // count and page queries read the whole table.
            Descriptions += GetServerRecord(tblAUTUSERS[0], KeyFields, tblAUTUSERS, true, null, SqlParams);
            KeyFields = new String[1] { "COMPANYID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblAUTACCESS[0]));
            // AUTACCESS is replaced with the company's FORMID 105 rows, the rows GetYetkisiVar
            // looks up.
            Descriptions += GetServerRecord(tblAUTACCESS[0], KeyFields, tblAUTACCESS, true, " WHERE " + SrvLib.CompanyWhere() + " AND FORMID = 105 ",
                SqlParams);

            SrvLib.ProgresBarStep("Şube Döviz Kasaları Alınıyor.");
            KeyFields = new String[1] { "COMPANYID" };
            SqlParams.Clear();
            Descriptions += GetServerRecord(tblPOSDOVIZKASA[0], KeyFields, tblPOSDOVIZKASA, true, " WHERE " + SrvLib.CompanyWhere(), SqlParams);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("Kasa Tanımlar Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "CASHID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblCASH[0]));
                Descriptions += GetServerRecord(tblCASH[0], KeyFields, tblCASH, false, " WHERE " + SrvLib.CompanyWhere() +
                    " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

                SrvLib.ProgresBarStep("Banka Tanımları Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "BANKID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblBANK[0]));
                Descriptions += GetServerRecord(tblBANK[0], KeyFields, tblBANK, false, " WHERE " + SrvLib.CompanyWhere() + 
                    " AND DESCRIPTION='' AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

                SrvLib.ProgresBarStep("Banka Vade Tanımları Alınıyor.");
                KeyFields = new String[3] { "COMPANYID", "BANKID", "MONTH" };
                SqlParams.Clear();
                Descriptions += GetServerRecord(tblBANKPOSINFO[0], KeyFields, tblBANKPOSINFO, true, " WHERE " + SrvLib.CompanyWhere(), SqlParams);

                SrvLib.ProgresBarStep("Stok Birimleri Alınıyor.");
                KeyFields = new String[2] { "COMPANYID", "UNITID" };
                SqlParams.Clear();
                SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKUNIT[0]));
                Descriptions += GetServerRecord(tblSTOCKUNIT[0], KeyFields, tblSTOCKUNIT, false,
                " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);
            }

            KeyFields = new String[3] { "COMPANYID", "STOCKID", "UNITID" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblSTOCKUNITS[0]));
            Descriptions += GetServerRecord(tblSTOCKUNITS[0], KeyFields, tblSTOCKUNITS, false,
                " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE ", SqlParams);

            SrvLib.ProgresBarStep("Cari Stok Sözleşmeleri Alınıyor.");
            KeyFields = new String[5] { "COMPANYID", "ACTID", "STOCKID", "GRADEID", "CONTSTARTDATE" };
            SqlParams.Clear();
            SrvLib.AddParams_(SqlParams, "EDITDATE", GetLastRefreshDate(tblACTSTOCKCONT[0]));
            Descriptions += GetServerRecord(tblACTSTOCKCONT[0], KeyFields, tblACTSTOCKCONT, false, 
                " WHERE " + SrvLib.CompanyWhere() + " AND ISNULL(EDITDATE, '01.01.1900') >= @EDITDATE" +
                " AND ACTID IN (SELECT ACTID FROM ACT WHERE COMPANYID = " + SrvLib.Companyid +
                SQLDosyaVarmi("ACT") +
                " AND ISNULL(EDITDATE, '01.01.1900')>= @EDITDATE )", SqlParams);

            SrvLib.ProgresBarStep("Cari Stok Grup Söz. Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "ACTID", "STOCKGROUP" };
            Descriptions += GetServerRecord(tblACTSTOCKCONTGP[0], KeyFields, tblACTSTOCKCONTGP, false, " WHERE " + SrvLib.CompanyWhere(), null);

            SrvLib.ProgresBarStep("Grup Bazında İnd. Alınıyor.");
            KeyFields = new String[3] { "COMPANYID", "ACTGROUPCODE", "STOCKGROUPCODE" };
            Descriptions += GetServerRecord(tblGROUPCODEDISCOUNT[0], KeyFields, tblGROUPCODEDISCOUNT, false, "", null);

            if (VGenelTanimlar)
            {
                SrvLib.ProgresBarStep("Stok Departmanlar Alınıyor.");
                KeyFields = new String[1] { "POSDEPARTMAN" };
                Descriptions += GetServerRecord(tblSTOCKDEPARTMAN[0], KeyFields, tblSTOCKDEPARTMAN, false, "", null);
            }
            KeyFields = new String[2] { "CURRDATE", "CURRCODE" };
            SqlParams.Clear();
            // Currency rates are fetched for the latest CURRDATE on the server, as returned by
            // GetLastCurrDate.
            SrvLib.AddParams_(SqlParams, "CURRDATE", GetLastCurrDate());
            Descriptions += GetServerRecord(tblGLBCURRTRANS[0], KeyFields, tblGLBCURRTRANS, false, " WHERE CURRDATE = @CURRDATE", SqlParams);

            KeyFields = new String[2] { "CURRCODE", "CURRNAME" };
            Descriptions += GetServerRecord(tblGLBCURR[0], KeyFields, tblGLBCURR, true, "", SqlParams);

            if (VDepoBakiye)
            {
                SrvLib.ProgresBarStep("Stok Depo Bakiyeleri Alınıyor");
                KeyFields = new String[1] { "COMPANYID" };
                SqlParams.Clear();
                // Depot balances are replaced with the rows for SrvLib.Vdepotid plus the
                // STOCKDEPOTREM.SQL fragment. They are read straight from the table rather than a
                // VE_ view, in 5000-row pages.
                Descriptions += GetServerRecord(tblSTOCKDEPOTREM[0], KeyFields, tblSTOCKDEPOTREM, true, " WHERE "+SrvLib.CompanyWhere()+" AND DEPOTID=" + SrvLib.Vdepotid.ToString() + SQLDosyaVarmi("STOCKDEPOTREM"), SqlParams);
            }
            // All failure texts from GetServerRecord are shown together in one message, and the
            // method still returns true.
            if (Descriptions != "")
                SrvLib.MsgUyar(Descriptions);

            return true;
        
        }
        catch (SqlCeException ex)
        {
            SrvLib.WriteLog("CeTabloGuncelle : S > " + SrvLib.GetErrors(ex));
            throw new Exception("CeTabloGuncelle SQL:\nHata:" + ex.Message);
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("CeTabloGuncelle " + ex.Message);
            throw new Exception("CeTabloGuncelle SQL:\nHata:" + ex.Message);

        }
    }
    
    /// <summary>
    /// Public form of CeCreateCommand using CommandType.Text.
    /// </summary>
    public SqlCeCommand CeCreateCommand(string sqlString, ArrayList SqlParams)
    {
        return CeCreateCommand(sqlString, CommandType.Text, SqlParams);
    }

    /// <summary>
    /// Builds a command on CedbGlobal. The SQL is upper-cased and the texts (NOLOCK), TOP 1, TOP 2
    /// and TOP 10 are removed, so SELECT TOP 1 NAME FROM X (NOLOCK) becomes SELECT  NAME FROM X
    /// with a trailing space. Upper-casing also touches string literals and parameter names in the
    /// text, which is why mixed-case placeholders still bind. SrvLib.CeConnectdb is called before
    /// the connection is attached, and CeTransaction is attached while CeHasTrans_ is true.
    /// Failures are logged and give null.
    /// </summary>
    private SqlCeCommand CeCreateCommand(string sqlString, CommandType commandType, ArrayList SqlParams)
    {
        String sss="";
        try
        {

            sqlString = sqlString.ToUpper().Replace("(NOLOCK)", "");
            sqlString = sqlString.ToUpper().Replace("TOP 1", "");
            sqlString = sqlString.ToUpper().Replace("TOP 2", "");
            sqlString = sqlString.ToUpper().Replace("TOP 10", "");
            SqlCeCommand dbCommand = new SqlCeCommand();
            dbCommand.UpdatedRowSource = UpdateRowSource.Both;
            dbCommand.CommandType = commandType;

            SrvLib.CeConnectdb();
            dbCommand.Connection = CedbGlobal;
            if (CeHasTrans_) dbCommand.Transaction = CeTransaction;
            dbCommand.CommandText = sqlString;
            // Parameters are copied, by name and value, only when the text holds @; a list given
            // for SQL without placeholders is ignored.
            if (sqlString.Contains("@"))
            {
                if (SqlParams != null)
                {
                    for (int i = 0; i < SqlParams.Count; i++)
                    {
                        sss = sss + " " + i.ToString();
                        SqlCeParameter parameter = (SqlCeParameter)SqlParams[i];
                        dbCommand.Parameters.Add(parameter.ParameterName, parameter.Value);
                    }
                }
            }
            return dbCommand;
        }
        catch (SqlCeException ex)
        {
            SrvLib.WriteLog("CeCreateCommandSql : S : " + sss + " Sql : " + sqlString + " " + SrvLib.GetSqlAcikHaldeCe(sqlString, SqlParams) + " > " + SrvLib.GetErrors(ex));
            return null;
        }
        catch (Exception ex)
        {
            SrvLib.WriteLog("CeCreateCommand : S : " + sss + SrvLib.GetSqlAcikHaldeCe(sqlString, SqlParams) + " " + ex.Message);
            return null;
        }
    }
    
    /// <summary>
    /// Checks the local database file with SqlCeEngine.Verify. On failure it shows a message box,
    /// runs Repair with DeleteCorruptedRows and then RecoverCorruptedRows, and shrinks the file.
    /// The connection string repeats the one in CeConnectdb and must stay the same for both to
    /// refer to the same file.
    /// </summary>
    public void SQLSDFREPAIR()
    {
        SqlCeEngine en = new SqlCeEngine("Data Source=" + SrvLib.ProgramPath + "data\\LorvilioCe.sdf;Temp File Max Size=4048;Max Database Size=256;Max Buffer Size=2048");
        if (!en.Verify())
        {
            MessageBox.Show("Database is corrupted.");
            en.Repair(null, RepairOption.DeleteCorruptedRows);
            en.Repair(null, RepairOption.RecoverCorruptedRows);
            en.Shrink();
        }
    }

    /// <summary>
    /// Opens the shared connection when it is not already open. It sets the connection string for
    /// data\LorvilioCe.sdf under ProgramPath, creates the data folder and the database file when
    /// they are missing, opens the connection and calls SrvLib.SetCePeriodID. ProgramPath is joined
    /// straight to data\, so it must end in a path separator. Errors are logged and give false.
    /// </summary>
    public Boolean CeConnectdb()
    {
        try
        {
            if (CeHasActiveConnection()) return true;

            CedbGlobal.ConnectionString = "Data Source=" + SrvLib.ProgramPath + "data\\LorvilioCe.sdf;" +
                                                                "Temp File Max Size=4048;Max Database Size=256;Max Buffer Size=2048";
            if (!Directory.Exists(SrvLib.ProgramPath + "data\\"))
            {
                Directory.CreateDirectory(SrvLib.ProgramPath + "data\\");
            }
            using (SqlCeEngine en = new SqlCeEngine(CedbGlobal.ConnectionString))
            {
               // CreateDatabase runs only when the file named by CedbGlobal.Database is absent, so
               // an existing file is opened as it is.
               if (!File.Exists(CedbGlobal.Database))
                    en.CreateDatabase();                
            }
            CedbGlobal.Open();
            SrvLib.SetCePeriodID();

            return true;
        }
        catch (SqlCeException sqlceex)
        {
            SrvLib.WriteLog("CeConnectdb SqlCeException Hata > " + SrvLib.GetErrors(sqlceex));
            return false;
        }
        catch (Exception ex)
        {
            PreLoadSqlCe();
            SrvLib.WriteLog("CeConnectdb Hata : " + ex.Message);
            return false;
        }
    }  
}
