// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: a SELECT built from raw fragments and conditions.
using System.Reflection;
using System.Text;

namespace SqlSugar
{
    public interface ISugarQueryable<T>
    {
        /// <summary>
        /// Raw select list such as "`id`,`name`"; an empty string selects *.
        /// </summary>
        ISugarQueryable<T> Select(string selectList);

        /// <summary>
        /// Same table and filters, read as TResult (e.g. one column as string).
        /// </summary>
        ISugarQueryable<TResult> Select<TResult>(string column);

        ISugarQueryable<T> Where(List<IConditionalModel> conditionalModels);

        /// <summary>
        /// Raw SQL fragment whose @names are the properties of the parameters object.
        /// </summary>
        ISugarQueryable<T> Where(string whereString, object parameters);

        ISugarQueryable<T> OrderBy(string orderByString);

        List<T> ToList();

        T First();

        T Single();

        List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber);
    }

    internal sealed class SugarQueryable<T> : ISugarQueryable<T>
    {
        private readonly SqlSugarScope _db;
        private readonly string _table;
        private readonly List<string> _where;
        private readonly Dictionary<string, object> _parameters;
        private readonly List<string> _orderBy;
        private string _select = "*";

        public SugarQueryable(SqlSugarScope db, string table)
            : this(db, table, new List<string>(), new Dictionary<string, object>(), new List<string>())
        {
        }

        private SugarQueryable(SqlSugarScope db, string table, List<string> where, Dictionary<string, object> parameters, List<string> orderBy)
        {
            _db = db;
            _table = table;
            _where = where;
            _parameters = parameters;
            _orderBy = orderBy;
        }

        public ISugarQueryable<T> Select(string selectList)
        {
            _select = string.IsNullOrWhiteSpace(selectList) ? "*" : selectList;
            return this;
        }

        public ISugarQueryable<TResult> Select<TResult>(string column)
        {
            var query = new SugarQueryable<TResult>(_db, _table, new List<string>(_where), new Dictionary<string, object>(_parameters), new List<string>(_orderBy));
            return query.Select(column);
        }

        public ISugarQueryable<T> Where(List<IConditionalModel> conditionalModels)
        {
            foreach (var condition in conditionalModels ?? new List<IConditionalModel>())
            {
                if (condition is ConditionalModel model)
                {
                    _where.Add(Render(model));
                }
                else if (condition is ConditionalCollections group)
                {
                    var sql = new StringBuilder();
                    foreach (var item in group.ConditionalList ?? new List<KeyValuePair<WhereType, ConditionalModel>>())
                    {
                        if (sql.Length > 0)
                        {
                            sql.Append(item.Key == WhereType.Or ? " OR " : " AND ");
                        }
                        sql.Append(Render(item.Value));
                    }
                    if (sql.Length > 0)
                    {
                        _where.Add(sql.ToString());
                    }
                }
                else if (condition != null)
                {
                    throw new NotSupportedException($"Condition type {condition.GetType().Name} is not supported.");
                }
            }
            return this;
        }

        public ISugarQueryable<T> Where(string whereString, object parameters)
        {
            if (parameters != null)
            {
                foreach (var property in parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length == 0 && property.CanRead)
                    {
                        _parameters[property.Name] = property.GetValue(parameters);
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(whereString))
            {
                _where.Add(whereString);
            }
            return this;
        }

        public ISugarQueryable<T> OrderBy(string orderByString)
        {
            if (!string.IsNullOrWhiteSpace(orderByString))
            {
                _orderBy.Add(orderByString);
            }
            return this;
        }

        public List<T> ToList()
        {
            return _db.Query<T>(SelectSql(), _parameters);
        }

        public T First()
        {
            return _db.Query<T>(SelectSql() + " LIMIT 1", _parameters).FirstOrDefault();
        }

        public T Single()
        {
            var rows = _db.Query<T>(SelectSql() + " LIMIT 2", _parameters);
            if (rows.Count > 1)
            {
                throw new InvalidOperationException("The query returned more than one row.");
            }
            return rows.FirstOrDefault();
        }

        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            totalNumber = _db.Scalar<int>("SELECT COUNT(*)" + FromSql(), _parameters);
            var parameters = new Dictionary<string, object>(_parameters)
            {
                ["sugar_take"] = pageSize,
                ["sugar_skip"] = (Math.Max(pageIndex, 1) - 1) * pageSize,
            };
            return _db.Query<T>(SelectSql() + " LIMIT @sugar_take OFFSET @sugar_skip", parameters);
        }

        private string FromSql()
        {
            var sql = " FROM " + EntityInfo.Quote(_table);
            if (_where.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", _where.Select(w => "(" + w + ")"));
            }
            return sql;
        }

        private string SelectSql()
        {
            var sql = "SELECT " + _select + FromSql();
            if (_orderBy.Count > 0)
            {
                sql += " ORDER BY " + string.Join(", ", _orderBy);
            }
            return sql;
        }

        private string AddParameter(object value)
        {
            var name = "sugar_p" + _parameters.Count;
            _parameters[name] = value;
            return "@" + name;
        }

        private string Render(ConditionalModel model)
        {
            var field = EntityInfo.Quote(model.FieldName ?? "");
            var value = model.FieldValue ?? "";
            switch (model.ConditionalType)
            {
                case ConditionalType.Equal: return field + " = " + AddParameter(value);
                case ConditionalType.NoEqual: return field + " <> " + AddParameter(value);
                case ConditionalType.GreaterThan: return field + " > " + AddParameter(value);
                case ConditionalType.GreaterThanOrEqual: return field + " >= " + AddParameter(value);
                case ConditionalType.LessThan: return field + " < " + AddParameter(value);
                case ConditionalType.LessThanOrEqual: return field + " <= " + AddParameter(value);
                case ConditionalType.Like: return field + " LIKE " + AddParameter("%" + value + "%");
                case ConditionalType.In:
                case ConditionalType.NotIn:
                    var list = string.Join(", ", value.Split(',').Select(v => AddParameter(v)));
                    return field + (model.ConditionalType == ConditionalType.In ? " IN (" : " NOT IN (") + list + ")";
                default: throw new NotSupportedException($"ConditionalType {model.ConditionalType} is not supported.");
            }
        }
    }
}
