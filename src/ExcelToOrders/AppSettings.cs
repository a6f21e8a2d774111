/*
 * Holds the importer's settings in one serializable object. Its properties carry component-model
 * category, display-name and description attributes, so a property grid shows them in three
 * groups: "Excel Şablon Ayarları", "Program Ayarları" and "Excel Cari Ayarları". Each property
 * only reads and writes its own backing field with no checks, so any int, including a negative
 * one, and any string, including null, is stored as given. Several backing fields are public, so
 * code can change a value through either the field or its property, and both see the same storage.
 */
using System;
using System.ComponentModel;


namespace ExcelToOrders
{
    /// <summary>
    /// Serialization that honours this attribute stores fields by name, private ones included, so
    /// renaming or retyping a field changes what earlier saved settings read back as.
    /// </summary>
    [Serializable]
    public class AppSettings
    {
        /// <summary>
        /// These backing fields are private, so only their properties reach them from outside the
        /// class.
        /// </summary>
        int stokNo = 0, miktar = 0, barkod = 0, fiyat = 0; string notlar = "";
        /// <summary>
        /// The fields desciption and desciption2 back Description and Description2. Under
        /// field-based serialization, these field names, not the property names, are what gets
        /// stored.
        /// </summary>
        int desciption = 0, desciption2 = 0, siparisno = 0; int fiyatTipi = 0;

        /// <summary>
        /// Unlike the fields above, these are public, so writes can skip the properties; because
        /// the properties add no logic, both routes give the same result.
        /// </summary>
        public int evralTuru = 0; public int siptarihi = 0, teslimtarihi = 0;
        /// <summary>
        /// These fields start at -1 while the template ints start at 0, so code that tests for an
        /// unassigned setting must compare against the default of the right group.
        /// </summary>
        public int excelDekiCariILCE = -1, excelDekiCariIL = -1, excelDekiCariAdres3 = -1, excelDekiCariAdres2 = -1, excelDekiCariAdres1 = -1, excelDekiCariTCNO = -1, excelDekiCariVNO = -1, excelDekiCariVD = -1;
        public int excelDekiCariAdi = -1, excelDekiCariNo = -1, excelDekiCaritel = -1, excelDekiCariemail = -1;
        /// <summary>
        /// The string settings start empty rather than null, but their setters accept null, so
        /// readers cannot rely on a non-null value after assignment.
        /// </summary>
        public string varsayilanmail = "", varsayilanevrakgrupkodu = "", carinoOnek = "";

        /// <summary>
        /// Category text is matched exactly, so properties with identical strings share one group
        /// and a single differing character opens a separate group.
        /// </summary>
        [Category("Excel Şablon Ayarları")]
        [DisplayName("Stok No")]
        [Description("Bellavex Stok Kartındaki Stok No ile Eşleşir. Stok bu alandan aranacaktır.")]
        public int StokNo{get{return stokNo;} set{stokNo=value;}}

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Miktarı")]
        [Description("Siparişe Aktarılacak Miktardır.")]
        public int Miktar { get { return miktar; } set { miktar = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Barkod")]
        [Description("Bellavex Stok Kartındaki Barkod No ile Eşleşir. Stok bu alandan aranacaktır.")]
        public int Barkod { get { return barkod; } set { barkod = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Fiyatı")]
        [Description("Siparişe Aktarılacak Fiyattır. Boş Olursa Yerine Evrak Türünde Seçilen Fiyat Getirilir")]
        public int Fiyat { get { return fiyat; } set { fiyat = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Satır Açıklması")]
        [Description("Sipariş Satır Açıklması")]
        public int Description { get { return desciption; } set { desciption = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Satır Açıklması-2")]
        [Description("Sipariş Satır Açıklması-2")]
        public int Description2 { get { return desciption2; } set { desciption2 = value; } }

        /// <summary>
        /// Unlike its neighbours this is a string, so a list such as 1,4,6,8 is kept exactly as
        /// typed; nothing in this class splits or checks it.
        /// </summary>
        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Notları")]
        [Description("Siparişe Aktarılacak Notlardır Örnek olarak 1,4,6,8 gibi çoklu yazırlabilir.")]
        public string Notlar { get { return notlar; } set { notlar = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Tarihi")]
        [Description("Siparişin Tarihidir. Boş Geçilirse Günün Tarihi Alınır.")]
        public int SiparisTarihi { get { return siptarihi; } set { siptarihi = value; } }

        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş Teslim Tarihi")]
        [Description("Siparişin Teslim Tarihidir. Sipariş Detayına Yazılır. En Büyük Tarih Başlığa Yazılır.")] 
        public int TeslimTarihi { get { return teslimtarihi; } set { teslimtarihi = value; } }

        /// <summary>
        /// The identifier contains the letter ş, so any code that refers to this property must use
        /// that exact spelling.
        /// </summary>
        [Category("Excel Şablon Ayarları")]
        [DisplayName("Sipariş No")]
        [Description("Siparişin Numarasıdır. Boş Olmamamalıdır. Aynı Nolara Tek Sipariş Oluşur.")]
        public int SiparişNo { get { return siparisno; } set { siparisno = value; } }


        [Category("Program Ayarları")]
        [DisplayName("Evrak Türü")]
        [Description("Siparişin Tanımlarındaki DOCUMENTTYPEID dir.FiyatTipi,Depo,AçıkKapalı,Fişno yu buradan alır. ")]
        public int EvralTuru { get { return evralTuru; } set { evralTuru = value; } }

        [Category("Program Ayarları")]
        [DisplayName("Stok Fiyat Tipi")]
        [Description("Eğer Fiyat Tipi Yazılırsa Evrak Türünden Geleni Ezer.")]
        public int FiyatTipi { get { return fiyatTipi; } set { fiyatTipi = value; } }

        [Category("Program Ayarları")]
        [DisplayName("Varsayılan Mail")]
        [Description("Varsayılan Mail")]
        public string VarsayilanMail { get { return varsayilanmail; } set { varsayilanmail = value; } }

        [Category("Program Ayarları")]
        [DisplayName("Varsayılan Evrak GrupKodu")]
        [Description("Varsayılan Evrak GrupKodu")]
        public string VarsayilanEvrakGrupKodu { get { return varsayilanevrakgrupkodu; } set { varsayilanevrakgrupkodu = value; } }

        [Category("Program Ayarları")]
        [DisplayName("Cari No Ön Ek")]
        [Description("Cari No Ön Ek")]
        public string CariNoOnEk { get { return carinoOnek; } set { carinoOnek = value; } }

        /// <summary>
        /// Every property in this group has the same description text, so only the display name
        /// tells them apart in a property grid.
        /// </summary>
        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDeki CariNo")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariNo { get { return excelDekiCariNo; } set { excelDekiCariNo = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariAdı")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]

        public int ExcelDekiCariAdi { get { return excelDekiCariAdi; } set { excelDekiCariAdi = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariVD")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariVD { get { return excelDekiCariVD; } set { excelDekiCariVD = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariVNO")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariVNO { get { return excelDekiCariVNO; } set { excelDekiCariVNO = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariTCNO")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariTCNO { get { return excelDekiCariTCNO; } set { excelDekiCariTCNO = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariAdres1")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariAdres1 { get { return excelDekiCariAdres1; } set { excelDekiCariAdres1 = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariAdres2")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariAdres2 { get { return excelDekiCariAdres2; } set { excelDekiCariAdres2 = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariAdres3")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariAdres3 { get { return excelDekiCariAdres3; } set { excelDekiCariAdres3 = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariIL")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariIL { get { return excelDekiCariIL; } set { excelDekiCariIL = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariILCE")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariILCE { get { return excelDekiCariILCE; } set { excelDekiCariILCE = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariTel")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariTel { get { return excelDekiCaritel; } set { excelDekiCaritel = value; } }

        [Category("Excel Cari Ayarları")]
        [DisplayName("ExcelDekiCariEMAIL")]
        [Description("Eğer Bu Alanda Veri Varsa Olaşan Evrak Bu Cariye Yazılır..")]
        public int ExcelDekiCariEMAIL { get { return excelDekiCariemail; } set { excelDekiCariemail = value; } }
         

    }

}
