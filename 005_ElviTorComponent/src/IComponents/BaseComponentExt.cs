/*
 * Converts a Json.NET token tree into a nested InputDataConfig tree. Each token's type name is
 * stored as a string, and leaf values are stored as their text form.
 */
using ElviTor.Component.LogicComponent;
using Newtonsoft.Json.Linq;

namespace ElviTor.Component.IComponents
{
    public static class BaseComponentExt
    {
        /// <summary>
        /// Recursive. Pass an existing config to fill it in place, or null to get a new one. The
        /// same instance is returned.
        /// </summary>
        public static InputDataConfig ToInputDataConfig(this JToken jToken, InputDataConfig inputDataConfig = null)
        {
            inputDataConfig = inputDataConfig ?? new InputDataConfig();
            switch (jToken.Type)
            {
                case JTokenType.Array:
                    inputDataConfig.Type = jToken.Type.ToString();
                    foreach (JToken child in jToken)
                    {
                        ToInputDataConfig(child, inputDataConfig);
                    }
                    break;

                // Each child of an object is a JProperty, so it gets a wrapper config that the
                // Property case fills. For example, {"a":1} gives root Type "Object", then
                // Childs[0] with Type "Property", and under it a child with Name "a", Type
                // "Integer" and Value "1".
                case JTokenType.Object:
                    inputDataConfig.Type = jToken.Type.ToString();
                    foreach (JToken child in jToken)
                    {
                        var newInputDataConfig = new InputDataConfig();
                        newInputDataConfig.Type = child.Type.ToString();
                        newInputDataConfig = ToInputDataConfig(child, newInputDataConfig);
                        inputDataConfig.Childs.Add(newInputDataConfig);
                    }
                    break;

                case JTokenType.Property:
                    var property = (JProperty)jToken;
                    var propertyConfig = new InputDataConfig();
                    // This starting Type is replaced when the property's value passes through one
                    // of the other cases below.
                    propertyConfig.Type = JTokenType.Array.ToString();
                    propertyConfig.Name = property.Name;
                    foreach (JToken child in jToken)
                    {
                        propertyConfig = ToInputDataConfig(child, propertyConfig);
                    }
                    inputDataConfig.Childs.Add(propertyConfig);
                    break;

                // Primitive tokens store their text in Value and their token type name in Type.
                default:
                    inputDataConfig.Type = jToken.Type.ToString();
                    inputDataConfig.Value = jToken.ToString();
                    break;
            }
            return inputDataConfig;
        }
    }
}
