// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: column attribute and the entity-to-table mapping.
using System.Reflection;
using Dapper;

namespace SqlSugar
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }

        public bool IsIgnore { get; set; }

        public string ColumnName { get; set; }
    }

    internal sealed record ColumnInfo(PropertyInfo Property, string Name, bool IsPrimaryKey, bool IsIdentity);

    /// <summary>
    /// Table = class name; columns = public instance read/write properties not marked IsIgnore,
    /// named by SugarColumn.ColumnName or the property name.
    /// </summary>
    internal sealed class EntityInfo
    {
        private static readonly Dictionary<Type, EntityInfo> Cache = new Dictionary<Type, EntityInfo>();

        private EntityInfo(Type type)
        {
            // In this stub the table name is always the class name, unlike SqlSugar, which can
            // take it from a SugarTable attribute.
            TableName = type.Name;
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<SugarColumn>(true)))
                .Where(x => x.Attribute == null || !x.Attribute.IsIgnore)
                .Select(x => new ColumnInfo(
                    x.Property,
                    string.IsNullOrEmpty(x.Attribute?.ColumnName) ? x.Property.Name : x.Attribute.ColumnName,
                    x.Attribute?.IsPrimaryKey == true,
                    x.Attribute?.IsIdentity == true))
                .ToList();
            PrimaryKey = Columns.FirstOrDefault(c => c.IsPrimaryKey)
                ?? Columns.FirstOrDefault(c => string.Equals(c.Name, "id", StringComparison.OrdinalIgnoreCase));
            SqlMapper.SetTypeMap(type, new CustomPropertyTypeMap(type, (_, column) =>
                Columns.FirstOrDefault(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase))?.Property));
        }

        public string TableName { get; }

        public List<ColumnInfo> Columns { get; }

        public ColumnInfo PrimaryKey { get; }

        public string PrimaryKeyName => PrimaryKey?.Name ?? "id";

        public static EntityInfo Get(Type type)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(type, out var info))
                {
                    info = new EntityInfo(type);
                    Cache[type] = info;
                }
                return info;
            }
        }

        public static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
