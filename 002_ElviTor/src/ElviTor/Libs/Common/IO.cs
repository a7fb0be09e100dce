using System.IO;
using System.Linq;

namespace ElviTor.Libs.Common
{
    public static class IO
    {
        /// <summary>
        /// Copies a folder with its sub folders, overwriting files already in the target.
        /// </summary>
        public static void CopyDirectory(string sourcePath, string targetPath)
        {
            Directory.CreateDirectory(targetPath);
            foreach (var file in Directory.GetFiles(sourcePath))
                File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)), true);
            foreach (var dir in Directory.GetDirectories(sourcePath))
                CopyDirectory(dir, Path.Combine(targetPath, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Drops the characters that a path may not hold on any system; '/' is kept as the separator.
        /// </summary>
        public static string RemoveInvalidPatheChars(string path)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat("\"<>|:*?\\").Where(c => c != '/').ToHashSet();
            return new string(path.Where(c => !invalid.Contains(c) && !char.IsControl(c)).ToArray());
        }
    }
}
