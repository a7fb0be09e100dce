namespace ElviTor.Component
{
    /// <summary>
    /// 查找对象类型
    /// </summary>
    public enum SearchObjectTypeEnum
    {
        /// <summary>
        /// Kind of member a search looks for.
        /// </summary>
        Property,
        Method
    }
}
