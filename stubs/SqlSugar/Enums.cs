// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: the enums its callers name.
namespace SqlSugar
{
    /// <summary>
    /// Database kinds, numbered as in SqlSugar.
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
