// Stand-in for the Appium .NET client (4.x) and the Appium server with its device, used by ElviTor.Libs' MyAppiumDriver.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Xml;

namespace OpenQA.Selenium.Appium
{
    /// <summary>
    /// The in-memory Appium server and its device, one per server Uri. Apps, files, clipboard,
    /// the current app and the performed gestures live here and survive new sessions.
    /// </summary>
    public sealed class AppiumDevice
    {
        public const string SessionGoneMessage = "A session is either terminated or not started";

        private static readonly ConcurrentDictionary<string, AppiumDevice> Devices = new ConcurrentDictionary<string, AppiumDevice>();

        private readonly object _gate = new object();
        private readonly HashSet<string> _sessions = new HashSet<string>();

        // Device state, only touched inside Run (under the device lock).
        internal readonly List<string> GestureLog = new List<string>();
        internal readonly Dictionary<string, XmlDocument> Apps = new Dictionary<string, XmlDocument>();
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        internal byte[] Clipboard = Array.Empty<byte>();
        internal string CurrentPackage;

        private AppiumDevice()
        {
        }

        /// <summary>The device behind the Appium server at this Uri (created on first use).</summary>
        public static AppiumDevice Get(Uri serverUri)
        {
            return Devices.GetOrAdd(serverUri.AbsoluteUri, _ => new AppiumDevice());
        }

        /// <summary>Every gesture performed on this device, oldest first.</summary>
        public IReadOnlyList<string> Gestures
        {
            get { lock (_gate) { return GestureLog.ToArray(); } }
        }

        public int ActiveSessionCount
        {
            get { lock (_gate) { return _sessions.Count; } }
        }

        /// <summary>Simulates the server dropping all current sessions (drivers are not told).</summary>
        public void EndSessions()
        {
            lock (_gate)
            {
                _sessions.Clear();
            }
        }

        internal string OpenSession()
        {
            string id = Guid.NewGuid().ToString("N");
            lock (_gate)
            {
                _sessions.Add(id);
            }
            return id;
        }

        internal void CloseSession(string sessionId)
        {
            lock (_gate)
            {
                _sessions.Remove(sessionId);
            }
        }

        // Runs one command of a session atomically; fails as the server does for a dead session.
        internal T Run<T>(string sessionId, Func<T> command)
        {
            lock (_gate)
            {
                if (!_sessions.Contains(sessionId))
                {
                    throw new WebDriverException(SessionGoneMessage + " (session " + sessionId + ").");
                }
                return command();
            }
        }

        /// <summary>A white 1-bit grayscale PNG of width x height.</summary>
        internal static byte[] BlankPng(int width, int height)
        {
            int rowBytes = (width + 7) / 8;
            var raw = new byte[(rowBytes + 1) * height];
            for (int y = 0; y < height; y++)
            {
                // Filter byte 0 (none), then all pixels white.
                Array.Fill(raw, (byte)0xFF, y * (rowBytes + 1) + 1, rowBytes);
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteUInt32BigEndian(header, (uint)width);
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
            header[8] = 1;  // bit depth
            header[9] = 0;  // colour type: grayscale
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            BinaryPrimitives.WriteUInt32BigEndian(buffer, (uint)data.Length);
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(buffer, 4);
            data.CopyTo(buffer, 8);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(8 + data.Length), Crc32(buffer, 4, data.Length + 4));
            png.Write(buffer);
        }

        private static uint Crc32(byte[] bytes, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
