using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// Reads the entries of a zip file, such as a built component package.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        private readonly ZipArchive _archive;

        private ZipStorer(ZipArchive archive)
        {
            _archive = archive;
        }

        /// <summary>
        /// Opens the file for reading; access is accepted for callers and not used.
        /// </summary>
        public static ZipStorer Open(string filename, FileAccess access)
        {
            return new ZipStorer(ZipFile.OpenRead(filename));
        }

        /// <summary>
        /// The entries of the central directory, with '/' as the folder separator.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            return _archive.Entries.Select(e => new ZipFileEntry { FilenameInZip = e.FullName.Replace('\\', '/'), Entry = e }).ToList();
        }

        public bool ExtractFile(ZipFileEntry entry, out byte[] bytes)
        {
            using (var stream = entry.Entry.Open())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                bytes = ms.ToArray();
            }
            return true;
        }

        public void Close()
        {
            _archive.Dispose();
        }

        public void Dispose()
        {
            Close();
        }

        public class ZipFileEntry
        {
            public string FilenameInZip { get; set; }

            internal ZipArchiveEntry Entry { get; set; }
        }
    }
}
