// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: the scope that opens connections and runs SQL over Dapper.
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using MySqlConnector;

namespace SqlSugar
{
    /// <summary>
    /// Every command opens a fresh connection and disposes it afterwards, so the scope is thread-safe.
    /// </summary>
    public class SqlSugarScope
    {
        private readonly ConnectionConfig _config;

        public SqlSugarScope(ConnectionConfig config)
        {
            _config = config;
        }

        public AopProvider Aop { get; } = new AopProvider();

        /// <summary>
        /// Opens and closes one connection, so a bad connection string fails here.
        /// </summary>
        public void Open()
        {
            // The connection is disposed as soon as it opens in this stub, unlike SqlSugar, whose
            // Open keeps the scope's connection open until Close.
            using var connection = OpenConnection();
        }

        /// <summary>
        /// Releases the pooled connections for this connection string.
        /// </summary>
        public void Close()
        {
            // ClearPool empties the provider's whole pool for this connection string, so other
            // scopes using the same string lose their idle connections too. SqlSugar's Close only
            // closes the scope's own connection.
            if (_config.DbType == DbType.Sqlite)
            {
                SqliteConnection.ClearPool(new SqliteConnection(_config.ConnectionString));
            }
            else if (_config.DbType == DbType.MySql)
            {
                MySqlConnection.ClearPool(new MySqlConnection(_config.ConnectionString));
            }
        }

        public ISugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(this, EntityInfo.Get(typeof(T)).TableName);
        }

        public IInsertable<T> Insertable<T>(T insertObj) where T : class, new()
        {
            return new InsertableProvider<T>(this, insertObj);
        }

        internal string InsertSql(EntityInfo info, object entity, Dictionary<string, object> parameters)
        {
            var columns = info.Columns.Where(c => !c.IsIdentity).ToList();
            var table = EntityInfo.Quote(info.TableName);
            if (columns.Count == 0)
            {
                return _config.DbType == DbType.MySql ? $"INSERT INTO {table} () VALUES ()" : $"INSERT INTO {table} DEFAULT VALUES";
            }
            for (var i = 0; i < columns.Count; i++)
            {
                parameters["p" + i] = columns[i].Property.GetValue(entity);
            }
            var names = string.Join(", ", columns.Select(c => EntityInfo.Quote(c.Name)));
            var values = string.Join(", ", columns.Select((_, i) => "@p" + i));
            return $"INSERT INTO {table} ({names}) VALUES ({values})";
        }

        internal List<TRow> Query<TRow>(string sql, Dictionary<string, object> parameters)
        {
            using var connection = OpenConnection();
            Log(sql, parameters);
            return connection.Query<TRow>(sql, new DynamicParameters(parameters)).AsList();
        }

        internal TValue Scalar<TValue>(string sql, Dictionary<string, object> parameters)
        {
            using var connection = OpenConnection();
            Log(sql, parameters);
            return connection.ExecuteScalar<TValue>(sql, new DynamicParameters(parameters));
        }

        internal int Execute(string sql, Dictionary<string, object> parameters)
        {
            using var connection = OpenConnection();
            Log(sql, parameters);
            return connection.Execute(sql, new DynamicParameters(parameters));
        }

        internal int ExecuteReturnIdentity(string sql, Dictionary<string, object> parameters)
        {
            using var connection = OpenConnection();
            Log(sql, parameters);
            connection.Execute(sql, new DynamicParameters(parameters));
            var identitySql = _config.DbType == DbType.MySql ? "SELECT LAST_INSERT_ID()" : "SELECT last_insert_rowid()";
            Log(identitySql, new Dictionary<string, object>());
            return connection.ExecuteScalar<int>(identitySql);
        }

        private DbConnection OpenConnection()
        {
            DbConnection connection = _config.DbType switch
            {
                DbType.Sqlite => new SqliteConnection(_config.ConnectionString),
                DbType.MySql => new MySqlConnection(_config.ConnectionString),
                _ => throw new NotSupportedException($"DbType {_config.DbType} is not supported."),
            };
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private void Log(string sql, Dictionary<string, object> parameters)
        {
            Aop.OnLogExecuting?.Invoke(sql, parameters.Select(p => new SugarParameter("@" + p.Key, p.Value)).ToArray());
        }
    }

    public interface IInsertable<T>
    {
        /// <summary>
        /// Inserts the row and returns the id the database gave it.
        /// </summary>
        int ExecuteReturnIdentity();
    }

    internal sealed class InsertableProvider<T> : IInsertable<T> where T : class, new()
    {
        private readonly SqlSugarScope _db;
        private readonly T _entity;

        public InsertableProvider(SqlSugarScope db, T entity)
        {
            _db = db;
            _entity = entity;
        }

        public int ExecuteReturnIdentity()
        {
            var parameters = new Dictionary<string, object>();
            var sql = _db.InsertSql(EntityInfo.Get(typeof(T)), _entity, parameters);
            return _db.ExecuteReturnIdentity(sql, parameters);
        }
    }
}
