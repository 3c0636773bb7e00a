using System;
using System.Text.RegularExpressions;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// A file on the remote server: name, date, size and folder. A configuration archive is named
    /// m&lt;hash&gt;.zip (master) or s&lt;hash&gt;.zip (slave); Hash is that hash, else null.
    /// </summary>
    public class RemoteFileInfo
    {
        private static readonly Regex CONFIG_NAME = new Regex(@"^[ms]([0-9A-Za-z]+)\.zip$");

        public RemoteFileInfo(string name, DateTime date, long size, string path)
        {
            Name = name;
            Date = date;
            Size = size;
            Path = path;
        }

        public string Name { get; set; }

        public DateTime Date { get; set; }

        public long Size { get; set; }

        public string Path { get; set; }

        public string Hash
        {
            get
            {
                Match m = Name == null ? null : CONFIG_NAME.Match(Name);
                return m != null && m.Success ? m.Groups[1].Value : null;
            }
        }

        public override string ToString()
        {
            return Path + "/" + Name + " (" + Size + ", " + Date.ToString("yyyy-MM-dd HH:mm:ss") + ")";
        }
    }
}
