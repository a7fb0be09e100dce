/*
 * Request shapes: FilterModel labels a value with a count, MoveCategoryRequest moves many ids to
 * one category, SortRequest wraps one SortRow.
 */
namespace ElviTor.Libs
{
    public class FilterModel
    {
        public string label { get; set; }

        public object value { get; set; }

        public int number { get; set; }
    }
    public class MoveCategoryRequest
    {
        public int category_id { get; set; }

        public System.Collections.Generic.List<int> ids { get; set; } = new System.Collections.Generic.List<int>();
    }
    public class SortRequest
    {
        public SortRow darg_row { get; set; }
    }
    public class SortRow
    {
        public int id { get; set; }
        public decimal sort_id { get; set; }
    }
}
