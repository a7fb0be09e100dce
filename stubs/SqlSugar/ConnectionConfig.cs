// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: connection settings and logged parameters.
namespace SqlSugar
{
    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// Kept for the caller; every command opens and disposes its own connection anyway.
        /// </summary>
        public bool IsAutoCloseConnection { get; set; }

        public DbType DbType { get; set; }

        /// <summary>
        /// Kept for the caller; keys always come from SugarColumn attributes.
        /// </summary>
        public InitKeyType InitKeyType { get; set; }
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public class AopProvider
    {
        /// <summary>
        /// Called with the SQL and its parameters just before each command runs.
        /// </summary>
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }
}
