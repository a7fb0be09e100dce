/*
 * Gives the folder holding the executing assembly's file.
 */
using System.IO;
using System.Reflection;

namespace Localization.Json
{
    public static class PathHelpers
    {
        public static string GetApplicationRoot() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
