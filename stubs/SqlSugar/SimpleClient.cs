// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: CRUD by primary key for one entity type.
namespace SqlSugar
{
    public class SimpleClient<T> where T : class, new()
    {
        private readonly SqlSugarScope _db;
        private readonly EntityInfo _info = EntityInfo.Get(typeof(T));

        public SimpleClient(SqlSugarScope db)
        {
            _db = db;
        }

        private string Table => EntityInfo.Quote(_info.TableName);

        private string Key => EntityInfo.Quote(_info.PrimaryKeyName);

        /// <summary>
        /// Inserts every column except an identity one.
        /// </summary>
        public bool Insert(T insertObj)
        {
            var parameters = new Dictionary<string, object>();
            return _db.Execute(_db.InsertSql(_info, insertObj, parameters), parameters) > 0;
        }

        public T GetById(object id)
        {
            var parameters = new Dictionary<string, object> { ["pk"] = id };
            return _db.Query<T>($"SELECT * FROM {Table} WHERE {Key} = @pk LIMIT 1", parameters).FirstOrDefault();
        }

        public bool DeleteById(object id)
        {
            var parameters = new Dictionary<string, object> { ["pk"] = id };
            return _db.Execute($"DELETE FROM {Table} WHERE {Key} = @pk", parameters) > 0;
        }

        public bool DeleteByIds(object[] ids)
        {
            if (ids == null || ids.Length == 0)
            {
                return false;
            }
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < ids.Length; i++)
            {
                parameters["p" + i] = ids[i];
            }
            var list = string.Join(", ", parameters.Keys.Select(k => "@" + k));
            return _db.Execute($"DELETE FROM {Table} WHERE {Key} IN ({list})", parameters) > 0;
        }

        /// <summary>
        /// Writes every non-key column to the row with the entity's key.
        /// </summary>
        public bool Update(T updateObj)
        {
            var key = _info.PrimaryKey ?? throw new InvalidOperationException($"{typeof(T).Name} has no primary key property.");
            var columns = _info.Columns.Where(c => c != key).ToList();
            if (columns.Count == 0)
            {
                return false;
            }
            var parameters = new Dictionary<string, object> { ["pk"] = key.Property.GetValue(updateObj) };
            for (var i = 0; i < columns.Count; i++)
            {
                parameters["p" + i] = columns[i].Property.GetValue(updateObj);
            }
            var sets = string.Join(", ", columns.Select((c, i) => EntityInfo.Quote(c.Name) + " = @p" + i));
            return _db.Execute($"UPDATE {Table} SET {sets} WHERE {Key} = @pk", parameters) > 0;
        }
    }
}
