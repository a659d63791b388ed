using GALRALIX;

namespace UploadVisitor.Model
{
    /// <summary>
    /// 访客记录，对应VISITOR表；CREATETIME由数据库默认值填写，只读
    /// </summary>
    public class Visitor
    {
        [Column("MD5")]
        public string Md5 { get; set; }
        [Column("VISITTIME")]
        public string VisitTime { get; set; }
        /// <summary>
        /// 13位毫秒时间戳
        /// </summary>
        [Column("VISITTIMESTAMP")]
        public string VisitTimeStamp { get; set; }
        [Column("PRESEKEYWORD")]
        public string PreseKeyword { get; set; }
        [Column("SRCGRPNAME")]
        public string SrcGrpName { get; set; }
        [Column("TITLE")]
        public string Title { get; set; }
        [Column("ITEMID")]
        public string ItemId { get; set; }
        [Column("CITYNAME")]
        public string CityName { get; set; }
        [Column("OID")]
        public long? Oid { get; set; }
        [Column("WANGWANG")]
        public string Wangwang { get; set; }
        [Column("IP")]
        public string Ip { get; set; }
        [Column("DEVICE")]
        public long? Device { get; set; }
        [Column("PICTURL")]
        public string PictUrl { get; set; }
        [Column("RESERVEPRICE")]
        public double? ReservePrice { get; set; }
        [Column("STATUS")]
        public string Status { get; set; }
        public System.DateTime? CreateTime { get; set; }
    }

    /// <summary>
    /// 宝贝信息，从VISITOR表查询
    /// </summary>
    public class ItemInfo
    {
        public string ItemId { get; set; }
        public string Title { get; set; }
        public string Wangwang { get; set; }
        public double? ReservePrice { get; set; }
        public string PictUrl { get; set; }
    }

    /// <summary>
    /// 账户，userinfo为保存顺序
    /// </summary>
    public class User
    {
        [Column("USERNAME")]
        public string Username { get; set; }
        [Column("PASSWORD")]
        public string Password { get; set; }
        [Column("USERINFO")]
        public string userinfo { get; set; }
    }

    /// <summary>
    /// 窗口设置
    /// </summary>
    public class WindowInitInfo
    {
        [Column("REFRESHSTYLE")]
        public long? RefreshStyle { get; set; }
        [Column("REFRESHRATE")]
        public long? RefreshRate { get; set; }
        [Column("ISAUTOWORK")]
        public bool? IsAutoWork { get; set; }
    }
}
