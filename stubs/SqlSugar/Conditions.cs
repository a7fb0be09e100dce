// Stand-in for the SqlSugar ORM, used by ElviTor.Libs: filter conditions for ISugarQueryable.Where.
namespace SqlSugar
{
    public interface IConditionalModel
    {
    }

    public class ConditionalModel : IConditionalModel
    {
        public string FieldName { get; set; }

        public ConditionalType ConditionalType { get; set; }

        public string FieldValue { get; set; }
    }

    /// <summary>
    /// A parenthesised group; each item after the first is joined by its WhereType.
    /// </summary>
    public class ConditionalCollections : IConditionalModel
    {
        public List<KeyValuePair<WhereType, ConditionalModel>> ConditionalList { get; set; } = new List<KeyValuePair<WhereType, ConditionalModel>>();
    }
}
