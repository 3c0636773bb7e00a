/*
 * Lists and downloads a device's configuration and data files from an FTP server, using FluentFTP,
 * under the path _dir/device/DATA. Connection settings come from the Settings singleton.
 * getConnection builds a client and probes once whether the server accepts wildcards in listings,
 * and it stores the answer in Settings. The listing methods take an optional client: they create
 * one when it is null, and they dispose a client only when they had to connect it themselves.
 * Returned listings are sorted by modification date, oldest first. Their dates are then shifted by
 * the offset found between the listing's date and GetObjectInfo's date for the newest file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using com.zalrenex.binary;
using FluentFTP;

namespace com.zalrenex.welrilio.view
{
    /**
     * Class FTPService defines service with which to get
     * logger configuration files and data files from a particular device
     * over a given FTP server.
     * 
     */
    public class FTPService
    {
        /// <summary>
        /// Orders listing items by Modified ascending, with null items placed before any non-null
        /// item, so the newest file ends up last in a sorted array.
        /// </summary>
        public class FTPFileDateComparer : IComparer<FtpListItem>
        {
            /// <summary>
            /// A shared comparer, reused by Sort and by getDataFilesSince.
            /// </summary>
            public static FTPFileDateComparer Instance = new FTPFileDateComparer();

            public static void Sort(FtpListItem[] files)
            {
                Utilities.IterativeMergeSort(files, Instance);
            }

            public int Compare(FtpListItem x, FtpListItem y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                    else
                    {
                        return DateTime.Compare(x.Modified, y.Modified);
                    }
                }
            }
        }



        /// <summary>
        /// Created when the type is first used; its constructor reads Settings.Instance, so
        /// Settings must be available by then.
        /// </summary>
        private static FTPService _instance = new FTPService();
        private String _server;
        private int _port;
        private String _user;
        private String _pass;
        private String _dir;
        private bool _pasv;
        private Boolean _allowWildCard = true;

        public static FTPService Instance {
            get { return _instance; }
        }

        protected FTPService()
        {
            updateFTPConnectionInfo();
        }

        /// <summary>
        /// Like the six-argument constructor, this leaves _port at zero; a later
        /// updateFTPConnectionInfo call overwrites every field from Settings.
        /// </summary>
        public FTPService(String server, String user, String pass, String dir, bool pasv) : this(server,user,pass,dir,pasv,true)
        {

        }

        public FTPService(String server, String user, String pass, String dir, bool pasv, Boolean allowWildCards)
        {
            _server = server;
            _user = user;
            _pass = pass;
            _dir = dir;
            _pasv = pasv;
            _allowWildCard = allowWildCards;
        }

        /// <summary>
        /// Gets the FTP Connection info from the Settings config and returns
        /// whether it differs from what was loaded before
        /// </summary>	
        public Boolean updateFTPConnectionInfo()
        {
            // Compares the current fields against Settings before overwriting them. For the
            // singleton's first call, unset fields are null or zero, so it reports a change unless
            // the settings hold those same values.
            Boolean needsUpdate = (_server != Settings.Instance.FtpServer) ||
                                  (_port != Settings.Instance.FtpPort) ||
                                  (_user != Settings.Instance.FtpUser) ||
                                  (_pass != Settings.Instance.GetDecryptedFtpPassword()) ||
                                  (_dir != Settings.Instance.FtpDirectory) ||
                                  (_pasv != Settings.Instance.FTPPassive) ||
                                  (_allowWildCard != Settings.Instance.FTPAllowListWildcards);

            //update the info
            _server = Settings.Instance.FtpServer;
            _port = Settings.Instance.FtpPort;
            _user = Settings.Instance.FtpUser;
            _pass = Settings.Instance.GetDecryptedFtpPassword();
            _dir = Settings.Instance.FtpDirectory;
            _pasv = Settings.Instance.FTPPassive;
            _allowWildCard = Settings.Instance.FTPAllowListWildcards;

            return needsUpdate;

        }

        public FtpClient getConnection()
        {
            // A trailing ":port" on the server overrides the FtpPort setting when it parses to a
            // positive number.
            String server = _server;
            // For example, "host:2121" gives port 2121 and server "host". With no colon, or a
            // colon at index 0, the configured _port is used.
            int pos = server.LastIndexOf(':');
            int port = _port;
            if (pos > 0)
            {
                int serverPort = StringUtilities.parseInt(server, pos + 1, 100, 0);
                if (serverPort > 0)
                {
                    port = serverPort;
                    server = server.Substring(0, pos);
                }
            }
            FtpClient c = new FtpClient(server, port, _user, _pass);
            // Both timeouts are five minutes, in milliseconds.
            c.ReadTimeout = c.DataConnectionReadTimeout = 5 * 60 * 1000;
            c.DownloadDataType = FtpDataType.Binary;
            c.DataConnectionType = _pasv ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            // Runs the wildcard probe only if Settings has not marked it tested. When it runs, it
            // connects c and leaves it open, so the returned client may already be connected.
            testAllowWildCards(c, false, false);
            return c;
        }

        /// <summary>
        /// Decides whether wildcard listings work and stores the result in Settings. Unless force
        /// is set, it does nothing once FTPTested is true. When no answer can be reached, nothing
        /// is saved, so the probe runs again on the next call.
        /// </summary>
        public void testAllowWildCards(FtpClient c, bool force, bool closeConnection)
        {
            if (!force)
            {
                if (Settings.Instance.FTPTested)
                    return;
            }

            Boolean connected = false;
            try {
                // With a null client, getConnection may first run its own non-forced probe before
                // this one continues.
                if (c == null)
                    c = getConnection();
                if (!c.IsConnected)
                {
                    c.Connect();
                    connected = true;
                }
                bool? test = null;
                FtpListItem[] m_files = null;
                try
                {
                    string path = _dir;
                    // An empty _dir gives "IJ*", while "/x" and "/x/" both give "/x/IJ*".
                    if (path.Length == 0 || path.EndsWith("/"))
                    {
                        path += "IJ*";
                    }
                    else
                    {
                        path += "/IJ*";
                    }
                    m_files = c.GetListing(path, FtpListOption.ForceList);
                    // An empty result is what the library gives for a 550 reply too, so only a
                    // listing that found entries shows wildcard support.
                    if (m_files.Length > 0)
                        test = true;
                    else
                        m_files = null;
                }
                catch
                {
                    //nothing here result is indeterminate 
                    //exception is thrown when the FtpServer does not support * or if we can't connect
                }
                if (m_files == null)
                { //we know that * is not supported, but can we find directories?
                    // A listing of the plain directory that returns an array marks wildcards as
                    // unsupported. If this call throws, the outer catch leaves the setting
                    // untouched.
                    m_files = c.GetListing(_dir, FtpListOption.Auto); //does it exist?
                    if (m_files != null)
                    {
                        test = false;
                    }
                }
                if (test != null)
                {
                    _allowWildCard = (Boolean)test;
                    Settings.Instance.FTPAllowListWildcards = _allowWildCard;
                    Settings.Instance.FTPTested = true;
                    Settings.Instance.Save();
                }
            }
            catch
            {
                // Any failure, including a failed connect, is swallowed, and the earlier settings
                // stay in force.
                return;
            }
            finally
            {
                // A passed-in client that was already connected is never disposed here, and
                // neither is one when closeConnection is false.
                if (c != null && connected && closeConnection)
                    c.Dispose();
            }
        }


        /// <summary>
        /// Returns the newest m_cfg_*.zip for the device, taken as the last item of getConfigs'
        /// date-sorted array, or null when there is none. Passing the client on lets getConfigs and
        /// getFile reuse the same connection.
        /// </summary>
        public MemoryFile getLastConfig(FtpClient c,  String device)
        {
            Boolean connected = false;
            try
            {
                if (c == null)
                    c = getConnection();
                if (!c.IsConnected)
                {
                    c.Connect();
                    connected = true;
                }
                FtpListItem[] allFiles = getConfigs(c, device);
                if (allFiles.Length == 0)
                    return null;
                FtpListItem last = allFiles[allFiles.Length - 1];
                return getFile(c, last);
            }
            finally
            {
                // The client is disposed only when this method opened it.
                if (connected)
                    c.Dispose();
            }
        }

        /// <summary>
        /// Lists m_cfg_*.zip files in the device's DATA folder, sorted oldest first, with dates
        /// corrected by updateFilesDate. It requires _allowWildCard to reflect what the server
        /// supports.
        /// </summary>
        public FtpListItem[] getConfigs(FtpClient c, String device)
        {
            Boolean connected = false;
            try
            {
                if (c == null)
                    c = getConnection();
                if (!c.IsConnected)
                {
                    c.Connect();
                    connected = true;
                }

                FtpListItem[] m_files = null;

                if (_allowWildCard)
                {
                    m_files = c.GetListing(_dir + "/" + device + "/DATA/m_cfg_*.zip", FtpListOption.ForceList);
                }
                else
                {
                    m_files = c.GetListing(_dir + "/" + device + "/DATA/", FtpListOption.Auto);
                    List<FtpListItem> finalList = new List<FtpListItem>(m_files);
                    // Decrementing i after RemoveAt keeps the loop from skipping the item that
                    // moves into the removed slot.
                    for (int i = 0; i < finalList.Count; i++)
                    {
                        if (!finalList[i].Name.StartsWith("m_cfg_") || !finalList[i].Name.EndsWith(".zip"))
                            finalList.RemoveAt(i--);
                    }
                    m_files = finalList.ToArray();
                }
                //sort the files by the Date
                FTPFileDateComparer.Sort(m_files);

                //parse each data file test to ensure well formated
                updateFilesDate(c, m_files);
                return m_files;

            }
            finally
            {
                if (connected)
                    c.Dispose();
            }

        }

        /// <summary>
        /// Collects m_{type}_{pattern} data files for the device, where each pattern is a date
        /// prefix narrowing the search window that ends at to. A null or empty type matches any
        /// type.
        /// </summary>
        public List<FtpListItem> getDataFilesSince(FtpClient c, String device, DateTime to, int days, String type = null)
        {
            List<FtpListItem> finalList = new List<FtpListItem>();
            List<String> searchFolders = new List<string>();
            //build a list of folders to look in (yyMM = year/month  yyMMdd=year/month/day)
            if (days <= 1)
            {
                // One day or less gives a single yyMMdd* pattern for the day of to.
                searchFolders.Add(to.ToString("yyMMdd") + "*");
            }
            else if (days <= 10)
            {
                for (int i = 0; i < days; i++)
                {
                    // From 2 to 10 days, one yyMMdd* pattern is added per day, so days = 3 covers
                    // to, to minus one day and to minus two days.
                    searchFolders.Add(to.AddDays(-i).ToString("yyMMdd") + "*");
                }
            }
            else 
            {
                // Longer spans switch to month-level yyMM* patterns when the span stays within the
                // same month or the previous one.
                if (to.AddDays(-days).Month == to.Month && days < 35)
                {
                    searchFolders.Add(to.ToString("yyMM") + "*");
                }
                else if (to.AddDays(-days).Month == to.Month - 1 && days < 62)
                {
                    searchFolders.Add(to.ToString("yyMM") + "*");
                    searchFolders.Add(to.AddDays(-days).ToString("yyMM") + "*");
                }
                else
                {
                    for (int year = to.Year; year < to.AddDays(-days).Year; year++)
                    {
                        if (year < 2010) break;
                        searchFolders.Add((year - 2000) + "*");
                    }
                }
            }
            if (searchFolders.Count == 0)
            {
                // When no pattern was added, a single "*" makes the search cover every name with
                // the prefix m_{type}_.
                searchFolders.Add("*");
            }
            if (String.IsNullOrEmpty(type))
                type = "*";
            Boolean connected = false;
            try
            {
                if (c == null)
                    c = getConnection();
                if (!c.IsConnected)
                {
                    c.Connect();
                    connected = true;
                }
                //now query for each folder in the searchFolders list the files in the folder (if it exists) and add to folderitems
                FtpListItem[] dataFolder = null;
                foreach (String folder in searchFolders)
                {
                    FtpListItem[] m_files = null;
                    if (_allowWildCard)
                    {
                        m_files = c.GetListing(_dir + "/" + device + "/DATA/m_" + type + "_" + folder, FtpListOption.ForceList);
                    }
                    else
                    {
                        // Without wildcard support, the whole DATA directory is listed once and each
                        // search folder keeps the names that its wildcard listing would give.
                        if (dataFolder == null)
                            dataFolder = c.GetListing(_dir + "/" + device + "/DATA/", FtpListOption.ForceList);
                        // Every search folder filters the same cached listing, so the directory is
                        // listed only once per call.
                        m_files = Array.FindAll(dataFolder, f => StringUtilities.CompareWWc("m_" + type + "_" + folder, f.Name));
                    }
                    if (m_files.Length > 0)
                        finalList.AddRange(m_files);
                }
                //now validate the whole thing
                for (int i = 0; i < finalList.Count; i++)
                {
                    // Only .bin and .csv files whose names start with "m_" are kept, whichever
                    // listing path produced them.
                    if (!finalList[i].FullName.EndsWith(".bin") &&
                        !finalList[i].FullName.EndsWith(".csv"))
                    {
                        finalList.RemoveAt(i--);
                        continue;
                    }
                    if (!finalList[i].Name.StartsWith("m_"))
                    {
                        finalList.RemoveAt(i--);
                        continue;
                    }
                }
                //sort the files by the Date
                finalList.Sort(FTPFileDateComparer.Instance);
                //optimization to see if the server and client are relatively time synced, so we will not continue to check the File Date with each file found.
                if (finalList.Count > 0)
                {
                    FtpListItem modLast = finalList[finalList.Count - 1];
                    FtpListItem lastItem = c.GetObjectInfo(modLast.FullName);
                    // The listing's date for the newest file is compared with the date that
                    // GetObjectInfo returns for that same file.
                    TimeSpan diff = modLast.Modified - lastItem.Modified;
                    if (diff.TotalMinutes > 30 || diff.TotalMinutes < -30)
                    { //check to see if is within 30 mins of server time, we will just say to be an hour off.
                        // Seconds are dropped and hours are truncated toward zero. For example, a
                        // difference of -1.5 hours gives -1 hour and -30 minutes, and subtracting
                        // that from every item aligns the dates with GetObjectInfo's value.
                        diff = new TimeSpan((int)diff.TotalHours, diff.Minutes, 0);
                        //apply this to all files
                        foreach (FtpListItem fi in finalList)
                        {
                            fi.Modified -= diff;
                        }
                    }
                }

                return finalList;

            }
            finally
            {
                if (connected)
                    c.Dispose();
            }
        }

        /// <summary>
        /// Works like the correction in getDataFilesSince, but with a 29-minute threshold. It needs
        /// a connected client and expects allFiles sorted so that the last item is the newest, and
        /// it changes the items' Modified values in place.
        /// </summary>
        public void updateFilesDate(FtpClient c, FtpListItem[] allFiles)
        {
            if (allFiles.Length == 0)
                return;
            FtpListItem modLast = allFiles[allFiles.Length - 1];
            FtpListItem lastItem = c.GetObjectInfo(modLast.FullName);
            TimeSpan diff = modLast.Modified - lastItem.Modified;
            if (diff.TotalMinutes > 29 || diff.TotalMinutes < -29)
            { //check to see if is within 29 mins of server time, we will just say to be an hour off.
                diff = new TimeSpan((int)diff.TotalHours, diff.Minutes, 0);
                //apply this to all files
                foreach (FtpListItem fi in allFiles)
                {
                    // All items get the same shift, so their relative order is kept.
                    fi.Modified -= diff;
                }
            }
        }


        /// <summary>
        /// A maxSize of -1 makes the overload download the whole file.
        /// </summary>
        public MemoryFile getFile(FtpClient c, FtpListItem f)
        {
            return getFile(c, f, -1);
        }
        /// <summary>
        /// Downloads into memory through c, which must already be usable because this method never
        /// connects or disposes it.
        /// </summary>
        public MemoryFile getFile(FtpClient c, FtpListItem f, int maxSize)
        {

            MemoryStream m_data = new MemoryStream();
            if (maxSize > 0)
            {
                long remoteOffset = 0;
                long maxStart = f.Size;
                // Any positive maxSize fetches only the last 1024 bytes, whatever maxSize is. For
                // example, a Size of 5000 starts the download at offset 3976, and files of 1024
                // bytes or less are fetched whole.
                if (maxStart > 1024)
                {
                    remoteOffset = maxStart - 1024;
                }
                c.Download(m_data, f.FullName, remoteOffset);
            }
            else
            {
                c.Download(m_data, f.FullName);
            }
            // The file keeps f.Modified, which may already have been shifted by the date
            // correction, and records DateTime.Now as a separate timestamp.
            return new MemoryFile(f.FullName, m_data.ToArray(), MemoryFile.Origin.Ftp, DateTime.Now, f.Modified);
        }
    }
}
