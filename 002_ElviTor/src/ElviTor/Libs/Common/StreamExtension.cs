/*
 * Adds a Close extension for streams that disposes the stream and then suppresses its finalizer.
 */
using System;
using System.IO;

namespace ElviTor.Libs.Common
{
    public static class StreamExtension
    {
        public static void Close(this Stream stream)
        {
            stream.Dispose();
            GC.SuppressFinalize(stream);
        }

    }
}
