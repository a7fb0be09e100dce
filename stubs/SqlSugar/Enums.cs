// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: the enums its callers name.
namespace SqlSugar
{
    /// <summary>
    /// Database kinds the data access connects to.
    /// </summary>
    public enum DbType
    {
        MySql = 0,
        Sqlite = 2
    }

    public enum InitKeyType
    {
        Attribute
    }

    public enum WhereType
    {
        And,
        Or
    }

    public enum ConditionalType
    {
        Equal,
        Like,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        In,
        NotIn,
        NoEqual
    }
}
