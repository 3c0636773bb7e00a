using System;
using System.IO;

namespace com.zalrenex.binary
{
    /// <summary>
    /// A file sent or received through YMODEM: its name, the stream holding its content and the
    /// computer and device dates of the transfer.
    /// </summary>
    public class FileContainer
    {
        public string Filename { get; set; }

        public Stream Stream { get; set; }

        public DateTime? ComputerDate { get; set; }

        public DateTime? DeviceDate { get; set; }

        public FileContainer()
        {
        }

        public FileContainer(string filename, Stream stream)
        {
            Filename = filename;
            Stream = stream;
        }

        /// <summary>
        /// Whole content of the stream, null when there is no stream.
        /// </summary>
        public byte[] getArray()
        {
            if (Stream == null)
                return null;
            if (Stream is MemoryStream)
                return ((MemoryStream)Stream).ToArray();
            long position = Stream.Position;
            Stream.Position = 0;
            MemoryStream ms = new MemoryStream();
            Stream.CopyTo(ms);
            Stream.Position = position;
            return ms.ToArray();
        }
    }
}
