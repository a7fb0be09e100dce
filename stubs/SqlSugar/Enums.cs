// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: the enums its callers name.
namespace SqlSugar
{
    /// <summary>
    /// Database kinds. Only MySql and Sqlite can connect; the others throw NotSupportedException.
    /// </summary>
    public enum DbType
    {
        MySql,
        SqlServer,
        Sqlite,
        Oracle,
        PostgreSQL
    }

    public enum InitKeyType
    {
        Attribute,
        SystemTable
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
        LikeLeft,
        LikeRight,
        NoEqual,
        IsNullOrEmpty,
        IsNot
    }
}
