namespace ElviTor.Component;

/// <summary>
/// Groups components by category. Values are positional, so adding members in the middle changes
/// the numbers.
/// </summary>
public enum CategoryEnum
{
    /// <summary>
    /// 通用
    /// </summary>
    Common,
    /// <summary>
    /// 系统
    /// </summary>
    System,
    /// <summary>
    /// 字符串
    /// </summary>
    String,
    /// <summary>
    /// 浏览器
    /// </summary>
    Browser,
    /// <summary>
    /// 爬取
    /// </summary>
    Spider,
    Spider_Url,
    Spider_Data,
    /// <summary>
    /// IO
    /// </summary>
    IO,
    /// <summary>
    /// 时间
    /// </summary>
    DateTime,
    /// <summary>
    /// 数学
    /// </summary>
    Math,
    /// <summary>
    /// 网络邮件
    /// </summary>
    NetWork_Mail,
    /// <summary>
    /// Excel文件
    /// </summary>
    Excel,
    /// <summary>
    /// 表格
    /// </summary>
    DataTable,
    List,
    LocalDevelop,
    Form,
    File,
    Directory,
    NetWork,
    NetWork_Http,
    NetWork_FTP,
    Dictionary,
    Other,
    Window,
    /// <summary>
    /// Word文档
    /// </summary>
    Word,
    Code,
    Clipboard,
    DataBase,
    MySQL,
    Sqlite,
    SqlServer,
    PgSQL,
    Oracle,
    Mobile,
    Notify
}
