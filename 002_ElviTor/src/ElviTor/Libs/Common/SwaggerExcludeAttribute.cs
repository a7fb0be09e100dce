using System;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// Leaves a property out of the API description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SwaggerExcludeAttribute : Attribute
    {
    }
}
