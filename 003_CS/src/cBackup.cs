/*
 * Collects files and directories into a cBackupData list and uploads them. Backup runs a two-step
 * JSON exchange over HTTP POST: the list is first sent without contents, the server's reply marks
 * which files it wants, and those are read, with XML configuration files stripped of
 * underscore-named values, and posted again. BackupZip instead packs every listed file into a
 * temporary zip, replaces the list with that single archive and uploads it either by FTP STOR or
 * in one JSON post. Both methods return an empty string on success, otherwise a message or
 * exception report, and log failures when a Logger is set.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Net;
using System.IO.Compression;
using System.Xml;

namespace TorteFen
{
    public class cBackup
    {
        /// <summary>
        /// Payload sent to the server; BackupZip replaces its file list with the archive.
        /// </summary>
        public cBackupData Data { get; set; }
        /// <summary>
        /// Endpoint used by SendData for every HTTP post.
        /// </summary>
        public string Address { get; set; }
        public Logger Log { get; set; }

        internal string sDefaultAddress = "http://backup.example/backup.php";
        /// <summary>
        /// Only BackupZip reads the FTP settings; when true it uploads by FTP instead of posting
        /// JSON.
        /// </summary>
        internal bool FTP { get; set; } = false;
        internal string FTP_URL { get; set; } = "";
        internal int FTP_Port { get; set; } = -1;
        internal bool FTP_UsePassive { get; set; } = false;
        internal string FTP_Login { get; set; } = "";
        internal string FTP_Password { get; set; } = "";
        internal string FTP_Directory { get; set; } = "";

        public cBackup()
        {
            Data = new cBackupData();
            Address = sDefaultAddress;
        }

        public cBackup(string AAddress)
        {
            Data = new cBackupData();
            Address = AAddress;
        }

        /// <summary>
        /// An empty AAddress falls back to the built-in default endpoint.
        /// </summary>
        public cBackup(string AICO, string AProgram, Logger ALog = null, string AAddress = "")
        {
            Data = new cBackupData(AICO, AProgram);
            Log = ALog;
            Address = AAddress == "" ? sDefaultAddress : AAddress;
        }

        /// <summary>
        /// Sets the FTP settings for BackupZip and leaves the identifier empty.
        /// </summary>
        public cBackup(string AProgram, string AURL, string ALogin, string APassword, string ADirectory = "", int APort = -1, bool AUsePassive = false)
        {
            Data = new cBackupData("", AProgram);
            FTP = true;
            FTP_URL = AURL;
            FTP_Port = APort;
            FTP_UsePassive = AUsePassive;
            FTP_Login = ALogin;
            FTP_Password = APassword;
            FTP_Directory = ADirectory;
        }

        /// <summary>
        /// Any exception, such as a missing path, is discarded, so the item is simply absent from
        /// the backup.
        /// </summary>
        public void AddFileOrDir(string AFile, string AMask = "*.*", string ADirectory = "", bool ARecursive = true)
        {
            try
            {
                Data.AddFileOrDir(AFile, AMask, ADirectory, ARecursive);
            }
            catch { }
        }

        /// <summary>
        /// Adds one file flagged for password stripping without recursion; if a directory is given,
        /// its files are added unflagged because cBackupData marks directory entries false.
        /// </summary>
        public void AddMainConfiguration(string AFile, string ADirectory = "", bool ARemovePasswords = true)
        {
            try
            {
                Data.AddFileOrDir(AFile, "*.*", ADirectory, false, ARemovePasswords);
            }
            catch { }
        }

        public System.Threading.Tasks.Task<string> BackupAsync(bool AIgnoreDebugMode = false)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<string>();

            ThreadPool.QueueUserWorkItem(o =>
            {
                tcs.SetResult(Backup(AIgnoreDebugMode));
            });
            return tcs.Task;
        }

        /// <summary>
        /// Recursively blanks the text of every node whose name starts with "_", e.g.
        /// &lt;_Secret&gt;abc&lt;/_Secret&gt; becomes empty; the recursion continues into the
        /// replaced content.
        /// </summary>
        private void RemovePasswords(XmlNodeList ANodes)
        {
            foreach (XmlNode xNode in ANodes)
            {
                if (xNode.Name.StartsWith("_"))
                    xNode.InnerText = "";
                RemovePasswords(xNode.ChildNodes);
            }
        }

        public string Backup(bool AIgnoreDebugMode = false)
        {
            string ResultStr, Json;

            // Outside debug mode, or when AIgnoreDebugMode is set, the upload proceeds.
            if (!AIgnoreDebugMode && Tools.IsInDebugMode())
                ResultStr = "Debug mód!";
            else
            {
                // The first post carries the list with Check true as set by the constructors and
                // no file contents.
                Json = JsonConvert.SerializeObject(Data);
                string sResult = "";
                try
                {
                    sResult = SendData(Json);
                    if (sResult.ToStringDef("") == "")
                    {
                        Log?.logEvent(2, "Odeslání souborů", "Data: ", Json);
                        return "Server nevrátil žádnou odpověď!";
                    }

                    // The reply uses the same cBackupData shape, with Resend set on files the
                    // server wants.
                    cBackupData ResultCheck = JsonConvert.DeserializeObject<cBackupData>(sResult);

                    // Keeps only flagged files that are also in the local list by FullPath, so the
                    // reply cannot make the client read other paths.
                    ResultCheck.Files.RemoveAll(x => !x.Resend || !Data.Files.Any(d => d.FullPath == x.FullPath));
                    if (ResultCheck.Files.FindAll(x => x.Resend).Count != 0)
                    {
                        foreach (cBackupFile ResendFile in ResultCheck.Files.FindAll(x => x.Resend))
                        {
                            // Flagged configuration files are parsed as XML and sent with secret
                            // values blanked; a parse failure aborts the whole backup with its
                            // report.
                            if (Data.Files.Any(d => d.FullPath == ResendFile.FullPath && d.RemovePasswords))
                            {
                                try
                                {
                                    XmlDocument Doc = new XmlDocument();
                                    Doc.XmlResolver = null;
                                    Doc.Load(ResendFile.FullPath);
                                    RemovePasswords(Doc.ChildNodes);
                                    ResendFile.FileContent = System.Text.Encoding.UTF8.GetBytes(Doc.SerializeToXmlString(System.Text.Encoding.UTF8));
                                }
                                catch (Exception ex)
                                {
                                    Log?.logEvent(2, "Odeslání souborů", ResendFile.FullPath, ex);
                                    return ex.GetFullReport();
                                }

                            }
                            else
                                ResendFile.FileContent = System.IO.File.ReadAllBytes(ResendFile.FullPath);
                        }
                        // Check false marks this second post as carrying file contents.
                        ResultCheck.Check = false;
                        Json = JsonConvert.SerializeObject(ResultCheck);

                        sResult = SendData(Json);

                        try
                        {
                            ResultCheck = JsonConvert.DeserializeObject<cBackupData>(sResult);
                            // A non-empty Error from the server is logged and returned as the
                            // result.
                            if ((ResultCheck.Error ?? "") != "")
                            {
                                Log?.logEvent(2, "Odeslání souborů", "Odeslání souborů", ResultCheck.Error);
                                return ResultCheck.Error;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log?.logEvent(2, "Odeslání souborů", "Odeslání souborů", ex);
                            return ex.GetFullReport() + Environment.NewLine + sResult;
                        }



                    }

                }
                catch (Exception ex)
                {
                    Log?.logEvent(2, "Odeslání Check", "Odeslání Check", ex);
                    return ex.GetFullReport() + Environment.NewLine + sResult;
                }


                // Reached both after a successful upload and when the server requested no files.
                ResultStr = "";
            }

            return ResultStr;
        }

        /// <summary>
        /// Unlike Backup, sends every listed file in one archive without first asking the server
        /// which ones it needs.
        /// </summary>
        public string BackupZip(bool AIgnoreDebugMode = false)
        {
            if (!AIgnoreDebugMode && Tools.IsInDebugMode())
                return "Debug mód!";
            string Json = "";
            try
            {
                // The temp name combines the program name and a timestamp to the second, e.g.
                // Program_yyyyMMddHHmmss.zip.
                cBackupFile ArchiveFile = new cBackupFile(Path.Combine(Path.GetTempPath(), Data.Program + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip"), DateTime.Now);
                ArchiveFile.Directory = "";

                if (System.IO.File.Exists(ArchiveFile.FullPath))
                {
                    try
                    {
                        System.IO.File.Delete(ArchiveFile.FullPath);
                    }
                    catch (Exception e)
                    {
                        return "Nepodařilo se smazat soubor " + ArchiveFile.FullPath + Environment.NewLine + e.GetFullReport();
                    }
                }

                // CreateNew throws if the file exists, which is why any leftover file is deleted
                // first.
                using (FileStream fs = new FileStream(ArchiveFile.FullPath, FileMode.CreateNew))
                {

                    // The inner using disposes the archive first, writing its central directory
                    // before the file is closed and read back.
                    using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create, true))
                    {

                        foreach (cBackupFile f in Data.Files)
                        {
                            if (f.RemovePasswords)
                            {
                                XmlDocument Doc = new XmlDocument();
                                Doc.XmlResolver = null;
                                Doc.Load(f.FullPath);
                                RemovePasswords(Doc.ChildNodes);
                                byte[] aContent = System.Text.Encoding.UTF8.GetBytes(Doc.SerializeToXmlString(System.Text.Encoding.UTF8));
                                // Entries are named by the full source path.
                                using (Stream oEntry = zip.CreateEntry(f.FullPath).Open())
                                    oEntry.Write(aContent, 0, aContent.Length);
                            }
                            else
                                zip.CreateEntryFromFile(f.FullPath, f.FullPath);

                        }
                    }
                }

                // The archive is held in memory and the temp file deleted, so nothing remains on
                // disk after a successful build.
                ArchiveFile.FileContent = System.IO.File.ReadAllBytes(ArchiveFile.FullPath);
                System.IO.File.Delete(ArchiveFile.FullPath);


                // After this call the instance lists only the archive; files added earlier are
                // gone from Data.
                Data.Files.Clear();
                Data.Files.Add(ArchiveFile);

                if (FTP)
                {

                    string rawURL = FTP_URL.StartsWith("ftp://") ? FTP_URL : "ftp://" + FTP_URL;
                    rawURL += FTP_Directory.Trim() == "" ? "" : "/" + FTP_Directory;
                    rawURL = rawURL + "/" + ArchiveFile.FileName;
                    FtpWebRequest request = WebRequest.Create(new Uri(rawURL)) as FtpWebRequest;
                    request.Method = "STOR";
                    request.UseBinary = true;
                    request.UsePassive = FTP_UsePassive;
                    request.KeepAlive = true;

                    // Credentials are attached only when a login or password is non-blank.
                    if (FTP_Login.Trim() != "" || FTP_Password.Trim() != "")
                        request.Credentials = new NetworkCredential(FTP_Login, FTP_Password);
                    using Stream ftpStream = request.GetRequestStream();
                    ftpStream.Write(Data.Files[0].FileContent, 0, Data.Files[0].FileContent.Length);
                    ftpStream.Flush();
                    ftpStream.Close();
                }
                else
                {
                    // Check false makes this single post a content upload with no prior list
                    // exchange.
                    Data.Check = false;
                    Json = JsonConvert.SerializeObject(Data);

                    string sResult = SendData(Json);
                    try
                    {
                        var ResultCheck = JsonConvert.DeserializeObject<cBackupData>(sResult);
                        if ((ResultCheck.Error ?? "") != "")
                        {
                            Log?.logEvent(2, "Odeslání souborů", "Odeslání souborů", ResultCheck.Error);
                            return ResultCheck.Error;
                        }

                    }
                    catch (Exception ex)
                    {
                        Log?.logEvent(2, "Odeslání souborů", "Odeslání souborů", ex);
                        return ex.GetFullReport() + Environment.NewLine + sResult;
                    }
                }


            }
            catch (Exception ex)
            {
                Log?.logEvent(2, "BackupZip", "BackupZip", ex);
                // Json is still empty here unless the HTTP branch had already serialized the
                // payload.
                return ex.GetFullReport() + Environment.NewLine + Json;
            }

            return "";
        }

        /// <summary>
        /// Posts the JSON to Address and returns the response body; GetResponse throws WebException
        /// on an error status, which callers catch and report.
        /// </summary>
        private string SendData(string AData)
        {
            WebRequest request = WebRequest.Create(Address);
            request.ContentType = "application/json";
            request.Method = "POST";
            using (var writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(AData);
                writer.Flush();
                writer.Close();
            }

            var httpResponse = request.GetResponse();

            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// JSON shape used in both directions; Check true means a list-only query, false a content
    /// upload, and Error carries the server's failure text.
    /// </summary>
    public class cBackupData
    {
        public string ICO { get; set; }
        public string Program { get; set; }
        public List<cBackupFile> Files { get; set; }
        public bool Check { get; set; }
        public string Error { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }




        public cBackupData()
        {
            ICO = "";
            Program = "";
            Files = new List<cBackupFile>();
            Check = true;
        }

        public cBackupData(string AICO, string AProgram)
        {
            ICO = AICO;
            Program = AProgram;
            Files = new List<cBackupFile>();
            Check = true;
        }

        /// <summary>
        /// File.GetAttributes throws for a missing path, which callers swallow; directory and file
        /// entries are deduplicated by FullPath.
        /// </summary>
        public void AddFileOrDir(string AFile, string AMask = "*.*", string ADirectory = "", bool ARecursive = true, bool ARemovePasswords = false)
        {
            FileAttributes attr = System.IO.File.GetAttributes(AFile);

            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
            {
                // Only files directly in this directory match here; subdirectories are handled by
                // the recursion below.
                string[] filesList = System.IO.Directory.GetFiles(AFile, AMask);

                foreach (string file in filesList)
                {
                    var Item = new cBackupFile();
                    Item.FileName = Path.GetFileName(file);
                    // With no label given the entry keeps its real directory; backslashes become
                    // forward slashes either way.
                    Item.Directory = ADirectory == "" ? Path.GetDirectoryName(file) : ADirectory;
                    Item.Directory = Item.Directory.Replace("\\", "/");
                    Item.FullPath = file;
                    Item.DateChange = System.IO.File.GetLastWriteTime(file);
                    Item.RemovePasswords = false;
                    if (!Files.Any(x => x.FullPath == Item.FullPath))
                        Files.Add(Item);
                }


                if (ARecursive)
                {
                    var filesListDirs = System.IO.Directory.GetDirectories(AFile);
                    foreach (var directory in filesListDirs)
                    {
                        // The label grows per level, e.g. "cfg" plus subdirectory "sub" becomes
                        // "cfg\sub", stored as "cfg/sub"; the recursive call does not pass
                        // ARemovePasswords.
                        AddFileOrDir(directory, AMask, ADirectory == "" ? directory : ADirectory + "\\" + Path.GetFileName(directory), ARecursive);
                    }
                }



            }
            else
            {
                var Item = new cBackupFile();
                Item.FileName = Path.GetFileName(AFile);
                Item.Directory = ADirectory == "" ? Path.GetDirectoryName(AFile) : ADirectory;
                Item.Directory = Item.Directory.Replace("\\", "/");
                Item.FullPath = AFile;
                Item.DateChange = System.IO.File.GetLastWriteTime(AFile);
                // Only single-file entries can carry the password-stripping flag.
                Item.RemovePasswords = ARemovePasswords;
                if (!Files.Any(x => x.FullPath == Item.FullPath))
                    Files.Add(Item);
            }
        }




    }

    /// <summary>
    /// One entry of the backup list; FileContent stays null until Backup or BackupZip loads it.
    /// </summary>
    public class cBackupFile
    {
        public string FileName { get; set; }
        public string Directory { get; set; }
        public string FullPath { get; set; }
        public DateTime DateChange { get; set; }
        public bool Resend { get; set; }
        public byte[] FileContent { get; set; }

        public bool RemovePasswords { get; set; }

        public cBackupFile()
        {
            FileName = "";
            Directory = "";
            FullPath = "";
            DateChange = DateTime.MinValue;
            Resend = false;
            RemovePasswords = false;
        }

        /// <summary>
        /// Used for the archive entry; FullPath keeps the whole given path while FileName and
        /// Directory are split from it.
        /// </summary>
        public cBackupFile(string AFileName, DateTime ADateChange)
        {
            FileName = Path.GetFileName(AFileName);
            Directory = Path.GetDirectoryName(AFileName);
            FullPath = AFileName;
            DateChange = ADateChange;
            Resend = false;
        }



    }
}
