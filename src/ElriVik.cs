/*
 * Runs as an invisible form that drives a four-stage background pipeline. It reloads share
 * profiles from XML files, walks the shares those profiles list to queue file paths, and reads
 * per-file classification text from alternate data streams into batched cache files. It then
 * replays those cache files as SQL against a central database. The stages hand work to each other
 * through shared queues and the profile list, and most of them wait or slow down while the control
 * file does not read "true". The write time of dbinfo.dat decides when enumeration reruns, and
 * that file also supplies the connection settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using XMLManager;

namespace ElriVik
{
    /// <summary>
    /// The designer settings make the form zero-opacity, borderless, minimized and absent from the
    /// taskbar, so it shows nothing on screen and serves as the host for the workers and threads
    /// started in the constructor.
    /// </summary>
    public class ElriVik : Form
    {
        /// <summary>
        /// UTC write time of dbinfo.dat as of the last full enumeration. It starts at MinValue, so
        /// the enumerate worker's first check always differs and runs one enumeration.
        /// </summary>
        private DateTime m_DBInfoTimeStamp;

        /// <summary>
        /// UTC write time of migact.dat when it was last read; the file's text is read again only
        /// after this value changes.
        /// </summary>
        private DateTime m_MigActTimeStamp;

        /// <summary>
        /// Profiles of the accepted component kinds, cleared and refilled in place by
        /// GetProfileInfo.
        /// </summary>
        private Lazy<List<Profile>> _profilesList;

        /// <summary>
        /// Maps each profile XML path to the UTC write time seen on the last poll. Entries are only
        /// added or updated here, and GetProfilesListFromXmls parses every key on each reload.
        /// </summary>
        private Lazy<Dictionary<string, DateTime>> _dictProfileFilesUpdateTime;

        /// <summary>
        /// Hands (full path, profile id as text, server) tuples from enumeration to the scan
        /// worker; Item1 is what FindFilesInFolder compares to avoid queuing a path twice.
        /// </summary>
        private Lazy<WaitingQueue<Tuple<string, string, string>>> _filesToScanList;

        /// <summary>
        /// Paths of .pdg cache files waiting to be replayed into the database. It is filled at
        /// startup from leftover cache files and afterwards by the scan worker.
        /// </summary>
        private Lazy<WaitingQueue<string>> _insertQueryWaitingList;

        private Lazy<WaitingQueue<string>> _filesToDbList;

        /// <summary>
        /// Share descriptions gathered during enumeration. The scan worker reads them to swap a
        /// file's UNC share prefix for the server-local folder, and every enumeration pass appends
        /// to the list again.
        /// </summary>
        private List<FSAShareInfo> m_IFSAShareInfo = new List<FSAShareInfo>();

        private DateTime m_FileLastUpdateTime;

        /// <summary>
        /// Set only from the content of migact.dat, so it is false until that file has been read as
        /// "true"; until then the enumerate, scan and push stages idle.
        /// </summary>
        private bool _keepRunning;
        private IContainer components;
        private System.ComponentModel.BackgroundWorker bgWorkerCheckProfile;
        private System.ComponentModel.BackgroundWorker bgWorkerEnumerateFiles;
        private System.ComponentModel.BackgroundWorker bgWorkerScanFiles;
        private System.ComponentModel.BackgroundWorker bgWorkerPushToDb;

        public ElriVik()
        {
            // This call must come first: it creates the four BackgroundWorker objects and attaches
            // their DoWork handlers, and the RunWorkerAsync calls below depend on both.
            InitializeComponent();
            // The control-file poller starts before the queues exist; it only touches the migact
            // timestamp and _keepRunning. A Thread created this way is a foreground thread, and
            // this one loops forever.
            Thread t = new Thread(new ThreadStart(CheckRunningOrQuit));
            t.Start();
            _profilesList = new Lazy<List<Profile>>();
            m_DBInfoTimeStamp = DateTime.MinValue;
            m_MigActTimeStamp = DateTime.MinValue;
            _dictProfileFilesUpdateTime = new Lazy<Dictionary<string, DateTime>>();
            _filesToScanList = new Lazy<WaitingQueue<Tuple<string, string, string>>>();
            _insertQueryWaitingList = new Lazy<WaitingQueue<string>>();
            // Started only after the profile map and list wrappers are assigned, because its
            // DoWork fills the map straight away.
            bgWorkerCheckProfile.RunWorkerAsync();
            // The scan worker is not started here. EnumDumpFilesAndStart starts it once leftover
            // cache files have been put back on the database queue.
            Thread t2 = new Thread(new ThreadStart(EnumDumpFilesAndStart));
            t2.Start();
            bgWorkerEnumerateFiles.RunWorkerAsync();
            bgWorkerPushToDb.RunWorkerAsync();
        }

        /// <summary>
        /// Appends only when &lt;folder&gt;\DsrsErrorLogs already exists; it never creates that
        /// folder. Each entry is framed by dashed Error lines and followed by a blank line.
        /// </summary>
        public void WriteErrorLogs(string ComponentFolderPath, string strLog)
        {
            string fpath = ComponentFolderPath + @"\DsrsErrorLogs";
            if (Directory.Exists(fpath))
            {
                fpath = fpath + @"\ErrorLogs.txt";
                string strAppend = "-------------------------------Error------------------------\n";
                strAppend = strAppend + strLog;
                strAppend = strAppend + "\n-----------------------------Error-----------------------------\n\n";
                File.AppendAllText(fpath, strAppend);
            }
        }

        /// <summary>
        /// Polls every 10 seconds. It reads migact.dat as UTF-16 and sets _keepRunning only when
        /// the whole text equals "true", ignoring case, so "TRUE" enables the pipeline but "true"
        /// with a trailing newline disables it. A missing file keeps the last value. Any failure is
        /// swallowed before the timestamp is saved, so the read is tried again on the next poll.
        /// </summary>
        private void CheckRunningOrQuit()
        {
            while (true)
            {
                try
                {
                    string migactFile = Common.GetCurrentPath + @"\migact.dat";
                    if (File.Exists(migactFile))
                    {
                        DateTime utcTime = File.GetLastWriteTimeUtc(migactFile);
                        if (utcTime != m_MigActTimeStamp)
                        {
                            string fileContent = File.ReadAllText(migactFile, Encoding.Unicode);
                            _keepRunning = fileContent.Equals("true", StringComparison.OrdinalIgnoreCase);
                            m_MigActTimeStamp = utcTime;
                        }
                    }
                }
                catch { }
                Thread.Sleep(10000);
            }
        }

        private void GetProfileInfo()
        {
            // The list is rebuilt in place under its own lock rather than replaced, so readers
            // keep the same object.
            lock (_profilesList.Value)
            {
                _profilesList.Value.Clear();
                // AddRange enumerates the lazy iterator here, so every profile XML is parsed while
                // the lock is still held.
                _profilesList.Value.AddRange(GetProfilesListFromXmls());
            }
            // The full collection runs after every reload, and only after the lock is released.
            GC.Collect();
        }

        /// <summary>
        /// Parses every path known to the profile map and yields only profiles whose
        /// Dataset.Component is windows, netapp or wincluster, ignoring case. Files that fail to
        /// parse are dropped silently.
        /// </summary>
        private IEnumerable<Profile> GetProfilesListFromXmls()
        {
            foreach (KeyValuePair<string, DateTime> mapItem in _dictProfileFilesUpdateTime.Value)
            {
                Profile objProfileSub = null;
                try
                {
                    objProfileSub = (Profile)XMLParser.ParseXML(mapItem.Key, typeof(Profile));
                }
                catch { }
                if (objProfileSub != null)
                {
                    // Component is read outside the try, so a profile with a null Dataset or
                    // Component throws from here up through GetProfileInfo into the check-profile
                    // worker's catch.
                    var strComponent = objProfileSub.Dataset.Component;
                    if (strComponent.Equals("windows", StringComparison.OrdinalIgnoreCase) || strComponent.Equals("netapp", StringComparison.OrdinalIgnoreCase) || strComponent.Equals("wincluster", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return objProfileSub;
                    }
                }
            }
            yield break;
        }

        private string GetCentralDbConnString()
        {
            string result = string.Empty;
            SqlConnectionStringBuilder sqlConBuilder = new SqlConnectionStringBuilder();
            string dbInfoFile = Common.GetCurrentPath + @"\dbinfo.dat";
            if (File.Exists(dbInfoFile))
            {
                int count = 0;
                string[] lines = File.ReadAllLines(dbInfoFile, Encoding.Unicode);
                foreach (string line in lines)
                {
                    switch (count)
                    {
                        case 0:
                        {
                            count++;
                            break;
                        }
                        case 1:
                        {
                            sqlConBuilder.DataSource = line;
                            count++;
                            break;
                        }
                        case 2:
                        {
                            sqlConBuilder.IntegratedSecurity = (line.Equals("1", StringComparison.Ordinal));
                            count++;
                            break;
                        }
                        case 3:
                        {
                            sqlConBuilder.UserID = ((line.Equals("N/A")) ? string.Empty : line);
                            count++;
                            break;
                        }
                        case 4:
                        {
                            sqlConBuilder.Password = ((line.Equals("N/A")) ? string.Empty : Common.DecryptString(line));
                            count++;
                            break;
                        }
                        // count stops growing at 5, so every line from index 5 onward overwrites
                        // the catalog: lines "DbA" then "DbB" there leave InitialCatalog as DbB.
                        case 5:
                        {
                            sqlConBuilder.InitialCatalog = line;
                            break;
                        }
                    }
                }
                // The builder's own rendering is edited afterwards. True is rewritten as the SSPI
                // form, and false has its key text removed entirely instead of being stated.
                result = sqlConBuilder.ConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI").Replace("Integrated Security=False", "");
            }
            return result;
        }

        /// <summary>
        /// Every 60 seconds, lists profiles\*.xml, records new files and changed UTC write times,
        /// and reloads the whole profile list once if anything differed. An exception ends the
        /// loop, and RunWorkerCompleted then restarts the worker.
        /// </summary>
        private void bgWorkerCheckProfile_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (true)
                {
                    string profilesFolder = Common.GetCurrentPath + (@"\profiles\");
                    bool bUpdate = false;
                    foreach (string strFile in Directory.EnumerateFiles(profilesFolder, "*.xml"))
                    {
                        var lastUpdatedTime = File.GetLastWriteTimeUtc(strFile);
                        if (!_dictProfileFilesUpdateTime.Value.ContainsKey(strFile))
                        {
                            _dictProfileFilesUpdateTime.Value.Add(strFile, lastUpdatedTime);
                            bUpdate = true;
                            continue;
                        }
                        // A change in any one file causes every known profile file to be parsed
                        // again, not just the changed one.
                        if (_dictProfileFilesUpdateTime.Value[strFile] != lastUpdatedTime)
                        {
                            _dictProfileFilesUpdateTime.Value[strFile] = lastUpdatedTime;
                            bUpdate = true;
                        }
                    }
                    if (bUpdate)
                    {
                        GetProfileInfo();
                    }
                    Thread.Sleep((60 * 1000));
                }
            }
            catch (Exception exp)
            {
                WriteErrorLogs(Common.GetCurrentPath, "Error bgWorkerCheckProfile_DoWork: " + exp.ToString());
                // A failed pass, such as a missing profiles folder, waits the usual minute before
                // RunWorkerCompleted restarts the worker.
                Thread.Sleep(60 * 1000);
            }
        }

        /// <summary>
        /// DoWork never sets e.Cancel and the class never calls CancelAsync, so Cancelled stays
        /// false and the worker restarts each time its loop ends through an exception.
        /// </summary>
        private void bgWorkerCheckProfile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                bgWorkerCheckProfile.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Checks dbinfo.dat once a minute and runs a full enumeration only when its UTC write time
        /// differs from the last one used. The stamp is saved after the enumeration returns, so a
        /// change made during a long walk causes another walk.
        /// </summary>
        private void bgWorkerEnumerateFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (true)
                {
                    DateTime dbInfoFilePt = File.GetLastWriteTimeUtc(Common.GetCurrentPath + @"\dbinfo.dat");
                    if (dbInfoFilePt != m_DBInfoTimeStamp)
                    {
                        EnumerateFilesInFolders();
                        m_DBInfoTimeStamp = dbInfoFilePt;
                    }
                    Thread.Sleep(60 * 1000);
                }
            }
            catch (Exception exp)
            {
                // Nothing restarts this worker, since its RunWorkerCompleted handler is empty;
                // after an exception here enumeration stops for the life of the process.
                WriteErrorLogs(Common.GetCurrentPath, "Error bgWorkerEnumerateFiles_DoWork: " + exp.ToString());
            }
        }

        /// <summary>
        /// Blocks in 5-second steps until at least one profile is loaded and _keepRunning is true,
        /// then handles each share folder of each profile. For each one it records an FSAShareInfo
        /// with the server-local path resolved through WMI, then walks the folder to queue its
        /// files.
        /// </summary>
        private void EnumerateFilesInFolders()
        {
            while (_profilesList.Value.Count == 0 || !_keepRunning)
            {
                Thread.Sleep(5000);
            }
            try
            {
                foreach (Profile objProfileM in _profilesList.Value)
                {
                    Dataset objDataset = objProfileM.Dataset;
                    foreach (Sharefolder objSharefolder in objDataset.Sharefolders)
                    {
                        FSAShareInfo oFSAShareInfo = new FSAShareInfo();
                        oFSAShareInfo.DomainNameWithUserName = objDataset.Username;
                        oFSAShareInfo.Password = Common.DecryptString(objDataset.Password);
                        // A folder path that already starts with \\ is taken as a full UNC path.
                        // Otherwise Server and FolderPath are joined, so "fs1" and "data\x" give
                        // \\fs1\data\x.
                        if (objSharefolder.FolderPath.StartsWith(@"\\"))
                        {
                            oFSAShareInfo.LogicalPath = GetLogicalPathFromSharePath(objSharefolder.FolderPath, objDataset.Username, oFSAShareInfo.Password);
                            oFSAShareInfo.SharePath = objSharefolder.FolderPath;
                        }
                        else
                        {
                            oFSAShareInfo.LogicalPath = GetLogicalPathFromSharePath(@"\\" + objSharefolder.Server + @"\" + objSharefolder.FolderPath, objDataset.Username, Common.DecryptString(objDataset.Password));
                            oFSAShareInfo.SharePath = @"\\" + objSharefolder.Server + @"\" + objSharefolder.FolderPath;
                        }
                        oFSAShareInfo.ServerIP = objSharefolder.Server;
                        oFSAShareInfo.ServerName = objSharefolder.Server;
                        // Appended on every pass, so repeated enumerations add more entries; the
                        // scan worker takes the first matching one.
                        m_IFSAShareInfo.Add(oFSAShareInfo);
                        string folderPath = objSharefolder.FolderPath;
                        // The walk starts from FolderPath as stored, and each queued file carries
                        // the profile id as text together with the server name.
                        FindFilesInFolder(new DirectoryInfo(folderPath), objProfileM.ProfileID.ToString(), objSharefolder.Server);
                    }
                }
            }
            catch (Exception exp)
            {
                WriteErrorLogs(Common.GetCurrentPath, "Error EnumerateFilesInFolders: " + exp.ToString());
            }
        }

        private string ConvertLongPath(string longPath)
        {
            string result = longPath;
            if (!longPath.StartsWith(@"\\?\UNC\"))
            {
                result = longPath.Replace(@"\\", @"\\?\UNC\");
            }
            return result;
        }

        /// <summary>
        /// Recurses depth first, queuing this folder's files before descending into subfolders. It
        /// throttles with 2 ms per file while running and 200 ms while paused; a pause slows the
        /// walk but does not stop it. An exception ends the work for this folder only, and the
        /// caller carries on with its siblings.
        /// </summary>
        private void FindFilesInFolder(DirectoryInfo dirInfo, string profileId, string fileServer)
        {
            try
            {
                if (Directory.Exists(dirInfo.FullName))
                {
                    IEnumerable<FileInfo> files = from file in dirInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly)
                                                  select file;
                    foreach (FileInfo file in files)
                    {
                        if (!_keepRunning)
                        {
                            Thread.Sleep(200);
                        }
                        else
                        {
                            Thread.Sleep(2);
                        }
                        lock (_filesToScanList.Value)
                        {
                            // Only paths still waiting are compared, one by one, so a file the
                            // scan worker has already dequeued can be queued again by a later
                            // enumeration.
                            bool bExistInQueue = _filesToScanList.Value.Any((Tuple<string, string, string> itm) => itm.Item1 == file.FullName);
                            if (!bExistInQueue)
                            {
                                _filesToScanList.Value.Enqueue(new Tuple<string, string, string>(file.FullName, profileId, fileServer));
                            }
                        }
                    }
                    DirectoryInfo[] directories = dirInfo.GetDirectories();
                    foreach (DirectoryInfo dirInfoSub in directories)
                    {
                        if (!_keepRunning)
                        {
                            Thread.Sleep(200);
                        }
                        FindFilesInFolder(dirInfoSub, profileId, fileServer);
                    }
                }
            }
            catch { }
        }

        private void bgWorkerEnumerateFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Puts .pdg files left in the cache folder by an earlier run back on the database queue,
        /// so finished batches still reach the database. It then starts the scan worker.
        /// </summary>
        private void EnumDumpFilesAndStart()
        {
            string cacheFolder = Common.GetCurrentPath + @"\DDCModule\cache";
            if (Directory.Exists(cacheFolder))
            {
                lock (_insertQueryWaitingList)
                {
                    foreach (string strFile in Directory.EnumerateFiles(cacheFolder, "*.pdg"))
                    {
                        _insertQueryWaitingList.Value.Enqueue(strFile);
                    }
                }
            }
            bgWorkerScanFiles.RunWorkerAsync();
        }

        /// <summary>
        /// Every 5 seconds, while running and files are waiting, takes up to 20 queued files,
        /// processes them concurrently and writes the resulting records to a cache file for the
        /// push worker. A file yields a record only if both its "ct" and "lp_ddc" alternate streams
        /// are non-empty.
        /// </summary>
        private void bgWorkerScanFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (true)
                {
                    // Shared by all parallel bodies of a batch and reset after a flush. Batches
                    // hold at most 20 files, so 20 records raise it from 1 to 21, and the flush
                    // after the batch writes them as one cache file.
                    int nFileCount = 1;
                    string strInterimFileContent = string.Empty;

                    while (_keepRunning && _filesToScanList.Value.Count > 0)
                    {
                        var lstFileNames = new List<Tuple<string, string, string>>();

                        for (int i = 0; i < 20; i++)
                        {
                            lock (_filesToScanList.Value)
                            {
                                if (_filesToScanList.Value.Count > 0)
                                {
                                    lstFileNames.Add(_filesToScanList.Value.Dequeue());
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // The whole batch runs concurrently. Appends to the shared buffer and
                        // counter are made under a lock on the batch list.
                        Parallel.ForEach(lstFileNames, new ParallelOptions()
                        {
                            MaxDegreeOfParallelism = 20
                        }, (Tuple<string, string, string> strFileToScan, ParallelLoopState state) =>
                        {
                            DateTime fileLastModifiedTime = DateTime.MinValue;
                            if (File.Exists(strFileToScan.Item1))
                            {
                                var strContentTime = ZenlaTor.PInvokeWin32Api.ReadAlternateStream(strFileToScan.Item1, "ct");
                                var strProfile = ZenlaTor.PInvokeWin32Api.ReadAlternateStream(strFileToScan.Item1, "lp_ddc");
                                Thread.Sleep(5);
                                if (!string.IsNullOrEmpty(strContentTime))
                                {
                                    try
                                    {
                                        // The stream time is first parsed as MM/dd/yyyy HH:mm:ss
                                        // with the invariant culture. If that fails, a
                                        // culture-dependent parse is tried, and if that fails too,
                                        // the result is DateTime.MinValue.
                                        fileLastModifiedTime = DateTime.ParseExact(strContentTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        DateTime.TryParse(strContentTime, out fileLastModifiedTime);
                                    }
                                    if (!string.IsNullOrEmpty(strProfile))
                                    {
                                        string strLastModTime = string.Empty;
                                        // The result has the layout yyyy_MM_dd_HH_mm_ss_tt.
                                        // GetQuery later keeps only the first six parts, so the
                                        // AM/PM part is carried along but ignored.
                                        strLastModTime = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", new object[]
                                        {
                                                    fileLastModifiedTime.ToString("yyyy"),
                                                    fileLastModifiedTime.ToString("MM"),
                                                    fileLastModifiedTime.ToString("dd"),
                                                    fileLastModifiedTime.ToString("HH"),
                                                    fileLastModifiedTime.ToString("mm"),
                                                    fileLastModifiedTime.ToString("ss"),
                                                    fileLastModifiedTime.ToString("tt")
                                        });
                                        // The access time comes from the file system in UTC, while
                                        // the modified time comes from the stream text.
                                        DateTime fileLastAccessedTime = File.GetLastAccessTimeUtc(strFileToScan.Item1);
                                        string strLastAccessedTime = string.Empty;
                                        strLastAccessedTime = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", new object[]
                                        {
                                                    fileLastAccessedTime.ToString("yyyy"),
                                                    fileLastAccessedTime.ToString("MM"),
                                                    fileLastAccessedTime.ToString("dd"),
                                                    fileLastAccessedTime.ToString("HH"),
                                                    fileLastAccessedTime.ToString("mm"),
                                                    fileLastAccessedTime.ToString("ss"),
                                                    fileLastAccessedTime.ToString("tt")
                                        });
                                        // Removes the long-path UNC prefix so the path can be
                                        // compared with the plain \\server\share paths collected
                                        // during enumeration.
                                        string strFileLogicalPath = strFileToScan.Item1.Replace(@"\\?\UNC\", @"\\");

                                        // This is a case-insensitive prefix match against every
                                        // collected share. For example, a share \\fs1\data
                                        // resolved to D:\data turns \\fs1\data\a.txt into
                                        // D:\data\a.txt.
                                        IEnumerable<FSAShareInfo> fileList = from FSAShareInfo file in m_IFSAShareInfo
                                                                             where strFileLogicalPath.ToLower().StartsWith(file.SharePath.ToLower())
                                                                             select file;

                                        try
                                        {
                                            // First throws when no share matches; the empty catch
                                            // then leaves the UNC path unchanged.
                                            string sharePath = fileList.First().SharePath;
                                            string logicalPath = fileList.First().LogicalPath;
                                            int index = strFileLogicalPath.IndexOf(sharePath, StringComparison.OrdinalIgnoreCase);
                                            strFileLogicalPath = strFileLogicalPath.Remove(index, sharePath.Length);
                                            strFileLogicalPath = strFileLogicalPath.Insert(index, logicalPath);
                                        }
                                        catch { }

                                        if (strFileLogicalPath.StartsWith("?"))
                                        {
                                            strFileLogicalPath = strFileLogicalPath.Replace("?\\UNC\\", @"\\");
                                        }
                                        // A result with no drive colon and no leading \\ is
                                        // treated as a UNC path that lost its prefix.
                                        if (!strFileLogicalPath.Contains(":") && !strFileLogicalPath.StartsWith(@"\\"))
                                        {
                                            strFileLogicalPath = @"\\" + strFileLogicalPath;
                                        }

                                        // The built element replaces the "<ps>" marker in the
                                        // lp_ddc stream text, so each output line is that text
                                        // with path, times, server and profile id spliced in.
                                        string strPs = string.Format("<ps><fp>{0}</fp><lmdt>{1}</lmdt><lat>{2}</lat><srv>{3}</srv><pr>{4}</pr>", strFileLogicalPath, strLastModTime, strLastAccessedTime, strFileToScan.Item3, strFileToScan.Item2);
                                        // lstFileNames is local to this batch, so the lock
                                        // serializes only this batch's parallel bodies while they
                                        // append to the shared buffer and counter.
                                        lock (lstFileNames)
                                        {
                                            strInterimFileContent = strInterimFileContent + strProfile.Replace("<ps>", strPs) + Environment.NewLine;
                                            string strCacheFilePath;
                                            if (nFileCount == 100)
                                            {
                                                strCacheFilePath = CommitToFile(strInterimFileContent);
                                                if (strCacheFilePath != null)
                                                {
                                                    lock (_insertQueryWaitingList.Value)
                                                    {
                                                        _insertQueryWaitingList.Value.Enqueue(strCacheFilePath);
                                                    }
                                                    strInterimFileContent = string.Empty;
                                                    GC.Collect();
                                                }
                                                nFileCount = 1;
                                                // Returning ends only this file's body; the other
                                                // files of the batch keep running.
                                                return;
                                            }
                                            nFileCount++;
                                        }
                                    }
                                }
                            }
                            return;
                        } );
                        // Whatever the batch buffered is written to one cache file and queued. If
                        // CommitToFile fails, the text stays buffered and is written together with
                        // the next batch.
                        if (!string.IsNullOrEmpty(strInterimFileContent))
                        {
                            string strCacheFilePath = CommitToFile(strInterimFileContent);
                            if (strCacheFilePath != null)
                            {
                                lock (_insertQueryWaitingList.Value)
                                {
                                    _insertQueryWaitingList.Value.Enqueue(strCacheFilePath);
                                }
                                strInterimFileContent = string.Empty;
                                GC.Collect();
                            }
                            nFileCount = 1;
                        }
                        Thread.Sleep(100);
                    }
                    Thread.Sleep(5000);
                }
            }
            catch (Exception exp)
            {
                WriteErrorLogs(Common.GetCurrentPath, "Error bgWorkerScanFiles_DoWork: " + exp.ToString());
            }
        }

        /// <summary>
        /// Strips every double backslash, splits on '\', and asks WMI on the first part (the
        /// server) for the Win32_Share named by the second part; then it appends the remaining
        /// parts to that share's Path. For example, \\fs1\data\sub\x with share Path D:\data gives
        /// D:\data\sub\x. A path with fewer than two parts comes back stripped, so \\fs1 gives fs1.
        /// </summary>
        public string GetLogicalPathFromSharePath(string UNCPath, string DomainNameWithUserName, string Password, bool bIsFirst = false, bool bIsLocal = false)
        {
            string lpthRet = string.Empty;
            try
            {
                if (!bIsLocal)
                {
                    UNCPath = UNCPath.Replace(@"\\", "");
                    string[] strPathParts = UNCPath.Split(new char[]
                    {
                        '\\'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (strPathParts.Length < 2)
                    {
                        return UNCPath;
                    }
                    ConnectionOptions ConnectionOpt = new ConnectionOptions();
                    ConnectionOpt.Username = DomainNameWithUserName;
                    ConnectionOpt.Password = Password;
                    ManagementScope Scope = new ManagementScope(string.Concat(new string[]
                    {
                        "\\\\",
                        strPathParts[0],
                        "\\root\\cimv2"
                    }), ConnectionOpt);
                    // A single quote in the share name is escaped with a backslash for the WQL
                    // string literal.
                    SelectQuery Query = new SelectQuery(("Select * From Win32_Share Where Name = '" + strPathParts[1].Replace("'", "\\'")) + "'");
                    ManagementObjectSearcher Search = new ManagementObjectSearcher(Scope, Query);
                    // If several shares match, the last one returned wins. If none match, the
                    // result starts empty and the extra parts are joined from there, so sub and x
                    // give \sub\x.
                    foreach (ManagementObject m in Search.Get())
                    {
                        lpthRet = m["path"].ToString();
                    }
                    if (strPathParts.Length > 2)
                    {
                        for (int i = 2; i < strPathParts.Length; i++)
                        {
                            lpthRet = (lpthRet.EndsWith("\\")) ? (lpthRet + strPathParts[i]) : (lpthRet + "\\" + strPathParts[i]);
                        }
                    }
                }
                else
                {
                    UNCPath = UNCPath.Replace(@"\\", "");
                    string[] strPathParts = UNCPath.Split(new char[]
                    {
                        '\\'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (strPathParts.Length < 2)
                    {
                        return UNCPath;
                    }
                    // The local branch passes no ConnectionOptions, so WMI connects as the account
                    // the process runs under.
                    ManagementScope Scope = new ManagementScope(string.Concat(new string[]
                    {
                        "\\\\",
                        strPathParts[0],
                        "\\root\\cimv2"
                    }));
                    SelectQuery Query = new SelectQuery(("Select * From Win32_Share Where Name = '" + strPathParts[1].Replace("'", "\\'")) + "'");
                    ManagementObjectSearcher Search = new ManagementObjectSearcher(Scope, Query);
                    foreach (ManagementObject m in Search.Get())
                    {
                        lpthRet = m["path"].ToString();
                    }
                    if (strPathParts.Length > 2)
                    {
                        for (int i = 2; i < strPathParts.Length; i++)
                        {
                            lpthRet = (lpthRet.EndsWith("\\")) ? (lpthRet + strPathParts[i]) : (lpthRet + "\\" + strPathParts[i]);
                        }
                    }
                }
                return lpthRet;
            }
            catch (Exception exp)
            {
                // Only one retry is made. If WMI refuses credentials for a local connection, the
                // call is repeated with none; otherwise it is repeated with only the text after
                // the last '\' of the user name. UNCPath has already been stripped by then, so a
                // second failure returns something like fs1\data\sub.
                if (!bIsFirst)
                {
                    if (exp.Message.Contains("User credentials cannot be used for local connections"))
                    {
                        bIsLocal = true;
                        return GetLogicalPathFromSharePath(UNCPath, "", "", true, bIsLocal);
                    }
                    string userName = DomainNameWithUserName.Split(new char[]
                    {
                        '\\'
                    }).Last<string>();
                    return GetLogicalPathFromSharePath(UNCPath, userName, Password, true, false);
                }
                return UNCPath;
            }
        }

        /// <summary>
        /// The name comes from GetRandomFileName with the dot removed, giving 11 characters plus
        /// ".pdg", and the cache folder is created on demand. On any failure it returns null, and
        /// callers keep their text buffered.
        /// </summary>
        private string CommitToFile(string interimFileContent)
        {
            string strCachedFileName = Path.GetRandomFileName().Replace(".", "") + ".pdg";
            try
            {
                if (!Directory.Exists(Common.GetCurrentPath + (@"\DDCModule\cache")))
                {
                    Directory.CreateDirectory(Common.GetCurrentPath + (@"\DDCModule\cache"));
                }
                File.WriteAllText(Common.GetCurrentPath + (@"\DDCModule\cache\") + strCachedFileName, interimFileContent);
                return Common.GetCurrentPath + (@"\DDCModule\cache\") + strCachedFileName;
            }
            catch { }
            return null;
        }

        private void bgWorkerScanFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Every 10 seconds, if running and cache files are waiting, opens one connection built
        /// from dbinfo.dat and drains the queue. For each cache file it replays the file's SQL,
        /// then runs the server and reference-table batch, and then deletes the file. A failure is
        /// logged and the loop tries again 10 seconds later.
        /// </summary>
        private void bgWorkerPushToDb_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (_keepRunning && _insertQueryWaitingList.Value.Count > 0)
                {
                    try
                    {
                        using (SqlConnection SqlConn = new SqlConnection(GetCentralDbConnString()))
                        {
                            int count = 0;
                            using (SqlCommand sqlComm = new SqlCommand())
                            {
                                string sqlCommText = string.Empty;
                                sqlComm.Connection = SqlConn;
                                if (SqlConn.State != ConnectionState.Open)
                                {
                                    SqlConn.Open();
                                }
                                while (_keepRunning && _insertQueryWaitingList.Value.Count > 0)
                                {
                                    // The file leaves the queue before it is processed. If
                                    // processing throws, the file is not queued again but stays in
                                    // the cache folder, and the next start re-queues it through
                                    // EnumDumpFilesAndStart.
                                    string cacheFilePath = _insertQueryWaitingList.Value.Dequeue();
                                    count++;
                                    // count is never reset while the connection is open, so
                                    // dbinfo.dat is checked only once, on the 20th file; if it
                                    // changed, the connection is rebuilt from the new settings.
                                    if (count == 20 && IsFileUpdate())
                                    {
                                        if (SqlConn.State == ConnectionState.Open)
                                        {
                                            SqlConn.Close();
                                        }
                                        SqlConn.ConnectionString = GetCentralDbConnString();
                                        sqlComm.Connection = SqlConn;
                                        SqlConn.Open();
                                    }
                                    string serverName = "";
                                    // GetQuery runs most of the file's statements itself, in
                                    // chunks, and returns the tail still to be run; serverName
                                    // comes back as the ServerName of the last line it parsed.
                                    sqlCommText = GetQuery(cacheFilePath, sqlComm, ref serverName);
                                    try
                                    {
                                        sqlComm.CommandText = sqlCommText;
                                        sqlComm.ExecuteNonQuery();
                                    }
                                    catch { }
                                    // When serverName is set, this batch adds the server to
                                    // ServerDetails if it is absent, creates FileAccessRef and
                                    // ProfileRef if they are missing, and copies into
                                    // FileAccessRef any RiskAnalysis.Reserved1 values not yet
                                    // there. Single quotes in the server name are doubled first.
                                    sqlComm.CommandText = string.Format(@"if not Exists(select FileServer from ServerDetails where fileServer= '{0}')
                                            begin
                                            insert into ServerDetails([FileServer]) Values('{0}')
                                            end
                                            IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[FileAccessRef]') AND type in (N'U'))
                                            BEGIN
                                            CREATE TABLE [dbo].[FileAccessRef](
	                                            [ClassificationId] [nvarchar](400) NOT NULL,
	                                            [LastAccessedTime] [datetime] NULL,
	                                            [Reserved1] [nvarchar](1024) NULL,
	                                            [Reserved2] [nvarchar](1024) NULL,
                                                CONSTRAINT [PK_FileAccessRef] PRIMARY KEY CLUSTERED 
                                            (
	                                            [ClassificationId] ASC
                                            ) WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                                            ) ON [PRIMARY]
                                            End

                                            if not exists (Select Name from Sys.tables where name = 'ProfileRef')
                                            begin
                                            CREATE TABLE [dbo].[ProfileRef] (
                                                [ClassificationId] NVARCHAR (400)  NOT NULL,
                                                [ProfileId]       INT             NULL,
                                                [Reserved1]       NVARCHAR (1024) NULL,
                                                [Reserved2]       NVARCHAR (1024) NULL
                                            )
                                            end

                                            INSERT INTO FILEACCESSREF ([ClassificationId]) 
                                                select RiskAnalysis.reserved1[ClassificationId] 
                                                from RiskAnalysis 
                                                where RiskAnalysis.Reserved1 not in 
                                                (
                                                    select FileAccessRef.ClassificationId from FileAccessRef
                                                )
                                            ", serverName == null ? null : serverName.Replace("'", "''"));
                                    try
                                    {
                                        // The batch is skipped when no line of the cache file
                                        // supplied a server name.
                                        if (!string.IsNullOrEmpty(serverName))
                                        {
                                            sqlComm.ExecuteNonQuery();
                                        }
                                    }
                                    catch { }
                                    sqlComm.Dispose();
                                    // The file is deleted whether or not either statement
                                    // succeeded, since both of their errors are swallowed.
                                    if (File.Exists(cacheFilePath))
                                    {
                                        File.Delete(cacheFilePath);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        WriteErrorLogs(Common.GetCurrentPath, "Error bgWorkerPushToDb_DoWork: " + exp.ToString());
                    }
                }
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Compares dbinfo.dat's local (not UTC) LastWriteTime with m_FileLastUpdateTime and
        /// returns true when they differ. Any failure to read the file counts as no change.
        /// </summary>
        private bool IsFileUpdate()
        {
            bool result = false;
            try
            {
                FileInfo fileInfo = new FileInfo(Common.GetCurrentPath + @"\dbinfo.dat");
                if (m_FileLastUpdateTime != fileInfo.LastWriteTime)
                {
                    result = true;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Each non-empty line of the cache file is one serialized PatternCollection. Its
        /// statements are added to a buffer, and once 100 have built up (count goes from 1 to 101)
        /// the buffer is executed and cleared, so 250 statements run as two batches of 100 and the
        /// last 50 are returned to the caller. A missing file returns null. If a line fails to
        /// parse, the lines after it are skipped and whatever is buffered is returned.
        /// </summary>
        private string GetQuery(string cacheFilePath, SqlCommand sqlComm, ref string serverName)
        {
            if (!File.Exists(cacheFilePath))
            {
                return null;
            }
            string strFileQuery = string.Empty;
            int count = 1;
            try
            {
                foreach (string strContent in File.ReadLines(cacheFilePath))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(PatternCollection));
                    // Bare ampersands, for example from file paths, are escaped so the line can be
                    // read as XML.
                    using (StringReader sReader = new StringReader(strContent.Replace("&", "&amp;")))
                    {
                        if (!string.IsNullOrEmpty(strContent))
                        {
                            PatternCollection patternCol = (PatternCollection)reader.Deserialize(sReader);
                            if (patternCol != null)
                            {
                                serverName = patternCol.ServerName;
                                foreach (string q in GetQuery(patternCol))
                                {
                                    strFileQuery = strFileQuery + q + Environment.NewLine;
                                    count++;
                                    if (count > 100)
                                    {
                                        sqlComm.CommandText = strFileQuery;
                                        // If execution fails, the buffer is kept and count stays
                                        // above 100, so the next statement retries the whole
                                        // growing buffer.
                                        try
                                        {
                                            sqlComm.ExecuteNonQuery();
                                            sqlComm.CommandText = string.Empty;
                                            strFileQuery = string.Empty;
                                            count = 1;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return strFileQuery;
        }

        /// <summary>
        /// Yields one T-SQL batch per pattern of the scanned file. Each batch inserts or updates
        /// the RiskAnalysis row keyed by Reserved1, inserts or updates that key's last access time
        /// in FileAccessRef, and adds a ProfileRef row for the key if it is absent.
        /// </summary>
        private IEnumerable<string> GetQuery(PatternCollection patterns)
        {
            string strQuery = "";
            // The insertion time is the local clock at the moment the enumeration starts, shared
            // by every pattern of the file and formatted as yyyy-MM-dd HH:mm:ss.
            DateTime insertionTime = DateTime.Now;
            string strInsertionTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", new object[]
            {
                insertionTime.Year.ToString(),
                insertionTime.Month.ToString("00"),
                insertionTime.Day.ToString("00"),
                insertionTime.Hour.ToString("00"),
                insertionTime.Minute.ToString("00"),
                insertionTime.Second.ToString("00")
            });
            foreach (PatternDDC objPattern in patterns.Patterns)
            {
                try
                {
                    // The stored underscore layout is turned into SQL text by keeping six parts:
                    // parts yyyy, MM, dd, HH, mm, ss and tt become yyyy-MM-dd HH:mm:ss, and tt is
                    // dropped. Fewer than six parts throws and is caught below.
                    string[] dateTimeMod = patterns.LastModificationTime.Split(new char[]
                    {
                        '_'
                    });
                    string fileLastModifiedTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", new object[]
                    {
                        dateTimeMod[0],
                        dateTimeMod[1],
                        dateTimeMod[2],
                        dateTimeMod[3],
                        dateTimeMod[4],
                        dateTimeMod[5]
                    });
                    string[] dateTimeAcc = patterns.LastAccessedTime.Split(new char[]
                    {
                        '_'
                    });
                    string fileLastAccessedTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", new object[]
                    {
                        dateTimeAcc[0],
                        dateTimeAcc[1],
                        dateTimeAcc[2],
                        dateTimeAcc[3],
                        dateTimeAcc[4],
                        dateTimeAcc[5]
                    });
                    // The row key is an MD5 hex of pattern name, path and server, and Reserved2
                    // holds the length of the unhashed text. For example, "SSN", "D:\a.txt" and
                    // "fs1" give "SSND:\a.txtfs1", so Reserved2 is 14.
                    string hashKey = objPattern.Name + patterns.FilePath + patterns.ServerName;
                    string Reserved2 = hashKey.Length.ToString();
                    string Reserved1 = MD5Hash(hashKey);
                    if (Reserved1.Length > 450)
                    {
                        Reserved1 = Reserved1.Substring(0, 450);
                    }
                    // An existing row is updated only when its risk value differs; otherwise a new
                    // row is inserted with DataOwner empty and Confidence Low, and errors inside
                    // each branch are ignored by the SQL's own try blocks.
                    strQuery = string.Format(@"if exists (select Reserved2 from RiskAnalysis where Reserved1 = N'{7}' and PropertyValue <> N'{3}')
                        begin
                            Begin try
    	                        update RiskAnalysis set PropertyValue = N'{3}', _when = {0} where Reserved1 = N'{7}'
                            end try
                            begin catch
                            end catch
                        end
                        else
                        begin 
                            begin try
                               Insert Into [RiskAnalysis] (_When, FilePath, ClassificationType, PropertyValue, DataOwner, InsertionTime, FileServer, Reserved1, Reserved2 , Confidence)
                                        Values ({0}, N'{1}', N'{2}', N'{3}', N'{4}', '{5}', N'{6}', N'{7}', {8} , N'Low');
                            end try
                            begin catch
                            end catch
                        end
                        If EXISTS (Select ClassificationId from FileAccessRef where ClassificationId = N'{7}')
                        Begin
                            begin try
                                UPDATE FileAccessRef set LastAccessedTime = N'{9}' where ClassificationId = N'{7}'
                            end try
                            begin catch
                            end catch
                        end
                        else
                        begin
                            INSERT INTO FileAccessRef (ClassificationId, LastAccessedTime)
                                                Values (N'{7}', N'{9}')
                        end

                        IF NOT EXISTS(select ClassificationId from ProfileRef where ClassificationId = N'{7}')
                            Begin
                                Begin try
                                    Insert into ProfileRef (ClassificationId, ProfileId) values (N'{7}', {10})
                                End try
                                Begin catch
                                end catch
                            End", new object[]
                    {
                                fileLastModifiedTime == "NULL" ? fileLastModifiedTime : "'" + fileLastModifiedTime.Replace("'", "''") + "'", 
                                patterns.FilePath.Replace("'", "''"),
                                objPattern.Name.Replace("'", "''"),
                                objPattern.RiskLevel.ToString().Replace("'", "''"),
                                "",
                                strInsertionTime.Replace("'", "''"),
                                patterns.ServerName.Replace("'", "''"),
                                Reserved1,
                                Reserved2,
                                fileLastAccessedTime.Replace("'", "''"),
                                FormatProfileId(patterns.ProfileId)
                    });
                }
                catch { }
                yield return strQuery;
            }
            yield break;
        }

        /// <summary>
        /// Returns the id as an invariant integer, or the bare SQL keyword NULL when it does not
        /// parse. For example, 42 gives 42, while "abc" or a null id gives NULL, because a null
        /// converts to an empty string.
        /// </summary>
        private static string FormatProfileId(object profileId)
        {
            int value;
            if (int.TryParse(Convert.ToString(profileId, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two lower-case hex digits, giving 32
        /// characters. Any failure, such as a null input, returns what has been built so far, which
        /// is an empty string when hashing itself fails.
        /// </summary>
        public string MD5Hash(string input)
        {
            StringBuilder hash = new StringBuilder();
            try
            {
                MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider();
                byte[] bytes = md5provider.ComputeHash(new UTF8Encoding().GetBytes(input));
                for (int i = 0; i < bytes.Length; i++)
                {
                    hash.Append(bytes[i].ToString("x2"));
                }
            }
            catch { }
            return hash.ToString();
        }

        private void bgWorkerPushToDb_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Releases whatever the designer container holds before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// All four workers are marked as cancellable. The form is sized 10 by 10, borderless,
        /// fully transparent, minimized and hidden from the taskbar, and its icon is loaded from
        /// the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElriVik));
            this.bgWorkerCheckProfile = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerEnumerateFiles = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerScanFiles = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerPushToDb = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // bgWorkerCheckProfile
            // 
            this.bgWorkerCheckProfile.WorkerSupportsCancellation = true;
            this.bgWorkerCheckProfile.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerCheckProfile_DoWork);
            this.bgWorkerCheckProfile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerCheckProfile_RunWorkerCompleted);
            // 
            // bgWorkerEnumerateFiles
            // 
            this.bgWorkerEnumerateFiles.WorkerSupportsCancellation = true;
            this.bgWorkerEnumerateFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerEnumerateFiles_DoWork);
            this.bgWorkerEnumerateFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerEnumerateFiles_RunWorkerCompleted);
            // 
            // bgWorkerScanFiles
            // 
            this.bgWorkerScanFiles.WorkerSupportsCancellation = true;
            this.bgWorkerScanFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerScanFiles_DoWork);
            this.bgWorkerScanFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerScanFiles_RunWorkerCompleted);
            // 
            // bgWorkerPushToDb
            // 
            this.bgWorkerPushToDb.WorkerSupportsCancellation = true;
            this.bgWorkerPushToDb.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerPushToDb_DoWork);
            this.bgWorkerPushToDb.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerPushToDb_RunWorkerCompleted);
            // 
            // ElriVik
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ElriVik";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
        #endregion

    }

}
