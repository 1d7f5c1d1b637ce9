/*
 * Sends requests to a remote gateway over TCP and turns the replies into strings, grids, numbers,
 * tables, files and typed objects, using one connection per call. Each public operation builds a
 * small XML text: a REQUEST element whose TASK attribute picks the operation, with any payload
 * passed through Tools.Compress in its body. It then hands that text to getResponse, which does
 * the socket exchange and applies Tools.Encrypt/Decrypt with the stored key when encrypt is set.
 * Replies end in a RESPONSE element. Callers either cut its text out by string search or load it
 * with XmlDocument, then read it through Tools.Decompress and JSON, DataTable or XmlSerializer.
 * The settings stored by the constructors are read by each call, and nothing else carries over
 * from one call to the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Data;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace TorteFen
{
    public sealed class XMLgateClient : IDisposable
    {
        /// <summary>
        /// Stays null when the string constructor can neither parse nor resolve the host;
        /// getResponse then fails at serverIP.AddressFamily and its catch returns null.
        /// </summary>
        internal IPAddress serverIP = null;
        internal int serverPort = 0;
        /// <summary>
        /// When true, getResponse runs the whole request text through Tools.Encrypt with key before
        /// sending, and the whole reply through Tools.Decrypt after receiving.
        /// </summary>
        internal bool encrypt = false;
        internal string key = null;
        /// <summary>
        /// The public constructors default this and databaseName to empty strings. Several builders
        /// send APPNAME unconditionally, and the four-parameter testUserLogin and overUzivatele
        /// send DATABASE even when it is empty, while others add DATABASE only for a non-empty
        /// name.
        /// </summary>
        internal string applicationName = null;
        internal string databaseName = null;

        /// <summary>
        /// Sent as the IC attribute by the print and PDF requests, and only when non-empty.
        /// </summary>
        internal string ic = null;

        /// <summary>
        /// Optional; when null, both logEvent overloads write nothing.
        /// </summary>
        internal Logger FLogger = null;

        public bool VerboseLogging;

        /// <summary>
        /// Forwards to FLogger when one is set and either VerboseLogging is on or ALogovatVzdy is
        /// true. Example: with a logger and VerboseLogging false, a call passing false is dropped,
        /// while a call using the default true is written.
        /// </summary>
        void logEvent(int typ, string aktivita, string zdroj, string text, bool ALogovatVzdy = true)
        {
            if (FLogger != null)
                if (VerboseLogging || ALogovatVzdy)
                    FLogger.logEvent(typ, aktivita, zdroj, text);
        }

        /// <summary>
        /// Same filter as the text overload, handing the exception itself to the logger instead of
        /// a message.
        /// </summary>
        void logEvent(int typ, string aktivita, string zdroj, Exception ex, bool ALogovatVzdy = true)
        {
            if (FLogger != null)
                if (VerboseLogging || ALogovatVzdy)
                    FLogger.logEvent(typ, aktivita, zdroj, ex);
        }

        /// <summary>
        /// Nothing to release: no socket or stream outlives a single call.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Shared by both public constructors; it sets everything except serverIP, which each
        /// public constructor fills in its own way.
        /// </summary>
        private XMLgateClient(int serverPort, bool encrypt, string key, string applicationName, string databaseName, string ic, Logger ALogger)
        {
            this.serverPort = serverPort;
            this.encrypt = encrypt;
            this.key = key;
            this.applicationName = applicationName;
            this.databaseName = databaseName;
            this.ic = ic;
            FLogger = ALogger;
        }

        public XMLgateClient(IPAddress serverIP, int serverPort, bool encrypt, string key, string applicationName = "", string databaseName = "", string ic = "", Logger ALogger = null) : this(serverPort, encrypt, key, applicationName, databaseName, ic, ALogger)
        {
            this.serverIP = serverIP;
        }

        public XMLgateClient(string serverIP, int serverPort, bool encrypt, string key, string applicationName = "", string databaseName = "", string ic = "", Logger ALogger = null) : this(serverPort, encrypt, key, applicationName, databaseName, ic, ALogger)
        {
            // A literal address such as a dotted IPv4 string is used as is; anything else is
            // treated as a host name. A failed TryParse leaves serverIP null.
            if (!IPAddress.TryParse(serverIP, out this.serverIP))
            {
                try
                {
                    // Takes the first address DNS returns. A lookup that throws or returns nothing
                    // is swallowed and leaves serverIP null, so the failure shows up only as null
                    // replies later.
                    IPHostEntry hostEntry = Dns.GetHostEntry(serverIP);
                    if ((hostEntry != null) && (hostEntry.AddressList.Length != 0))
                        this.serverIP = hostEntry.AddressList[0];
                }
                catch { }
            }
        }

        /// <summary>
        /// Performs one request/reply exchange on a fresh TCP connection and returns the full reply
        /// text. It returns null when the connection is not made within the timeout, when the reply
        /// never ends with the closing RESPONSE tag, or when anything throws.
        /// </summary>
        public string getResponse(string command)
        {
            try
            {
                // Encryption covers the whole XML text, declaration included, and happens before
                // the code-page conversion below.
                if (encrypt)
                    command = Tools.Encrypt(command, key);

                using Socket socket = new Socket(serverIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // The connect is started asynchronously only so that it can be bounded. WaitOne
                // allows up to 5000 ms, and the Connected check below decides the outcome rather
                // than WaitOne's return value.
                IAsyncResult iar = socket.BeginConnect(serverIP, serverPort, null, null);
                iar.AsyncWaitHandle.WaitOne(5000, true);

                if (!socket.Connected)
                    return null;

                // Request and reply are both converted with code page 1250, so the server must use
                // the same code page for the bytes on the wire.
                byte[] requestBytes = System.Text.Encoding.GetEncoding(1250).GetBytes(command);
                socket.Send(requestBytes);
                
                // A 256 KiB buffer is reused for every read; each read's text is appended before
                // the next read overwrites the buffer.
                byte[] buffer = new byte[262144];
                int bytes = socket.Receive(buffer);
                StringBuilder sb = new StringBuilder();
                sb.Append(Encoding.GetEncoding(1250).GetString(buffer, 0, bytes));
                int waitCounter = 0;
                // Keeps reading until the trimmed text ends with the closing RESPONSE tag.
                // waitCounter counts consecutive empty reads and is reset by any read that returns
                // data. After 100 empty reads in a row, each followed by a 10 ms sleep (about one
                // second), the loop gives up. Receive returns 0 once the server has shut down its
                // sending side.
                while (!sb.ToString().Trim().EndsWith("</RESPONSE>") && waitCounter++ < 100)
                {
                    bytes = socket.Receive(buffer);
                    if (bytes == 0) Thread.Sleep(10); else waitCounter = 0;
                    sb.Append(System.Text.Encoding.GetEncoding(1250).GetString(buffer, 0, bytes));
                }
                // Both directions are shut down before closing; the using declaration still
                // disposes the socket on the early returns and on exceptions.
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                command = sb.ToString();
                // Checked on the raw text before decryption, so with encrypt on, the received text
                // must still end with the literal closing tag to be accepted.
                if (!command.Trim().EndsWith("</RESPONSE>")) return null;
                if (encrypt)
                    command = Tools.Decrypt(command, key);
                return command;

            }
            catch (Exception e)
            {
                // Only the message is logged, and through Tools.DoLog rather than FLogger, so
                // VerboseLogging has no effect here.
                Tools.DoLog("XMLgateClient.getResponse", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Runs an SQL query and returns its result grid. When no reply arrives, it returns an
        /// empty array with Length 0 rather than null.
        /// </summary>
        public string[,] getStringArray(string command)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            // Of the TASK="SQL" builders in this class, only this one sends DATABASE.
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.AppendLine(" >");
            // The query travels in the element body as whatever Tools.Compress returns, appended
            // without XML escaping.
            sb.AppendLine(Tools.Compress(command));
            sb.AppendLine("</REQUEST>");
            command = sb.ToString();
            command = getResponse(command);
            if (command == null) return new string[,] { };
            // The payload is found by string search: from is one past the first '>' after
            // "<RESPONSE", and to is the position of the last '<'. For a reply ending in <RESPONSE
            // STATE="OK">xyz</RESPONSE>, from points at x and to at the '<' of the closing tag, so
            // Substring yields xyz.
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            // The decompressed payload is read with Newtonsoft.Json as a two-dimensional string
            // array, rows by columns.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
        }

        /// <summary>
        /// Asks for the printer list with a body-less PRINTERS request. The payload is cut out as
        /// in getStringArray and read as a JSON list of strings; the result is null when no reply
        /// arrives.
        /// </summary>
        public List<String> nactiDostupneTiskarny()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"PRINTERS\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(command);
        }

        /// <summary>
        /// Runs a scalar query and returns the first cell of the first row in Value. With no reply
        /// it returns false and Value stays "". An empty result returns APrazdnyOK, so the caller
        /// decides whether no rows counts as success.
        /// </summary>
        public bool GetValueString(string ACommand, out string Value, bool APrazdnyOK = false)
        {
            Value = "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            string[,] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
            // Length of a two-dimensional array counts all cells, so any result with at least one
            // row and one column takes this branch.
            if (result.Length > 0)
            {
                Value = result[0, 0];
                return true;
            }
            else
                return APrazdnyOK;
        }

        /// <summary>
        /// The bool outcome is dropped, so no reply and no rows both give the empty string. A
        /// present cell goes through ToStringDef with "" as its default.
        /// </summary>
        public string GetValueString(string ACommand)
        {
            string value = "";
            GetValueString(ACommand, out value, false);
            return value.ToStringDef("");
        }

        /// <summary>
        /// Like GetValueString, but the first cell must parse as an int; Value stays int.MinValue
        /// unless it does.
        /// </summary>
        public bool GetValueInt(string ACommand, out int Value, bool APrazdnyOK = false)
        {
            Value = int.MinValue;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            string[,] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
            int IntRes;
            // Empty results and unparsable cells take the same branch. With APrazdnyOK true, a
            // cell holding "abc" returns true while Value is still int.MinValue, so callers must
            // check the value as well.
            if ((result.Length > 0) && int.TryParse(result[0, 0], out IntRes))
            {
                Value = IntRes;
                return true;
            }
            else
                return APrazdnyOK;
        }

        /// <summary>
        /// Returns 0 for no reply, no rows, or a cell that is not an int, so a 0 from here cannot
        /// be told apart from a stored zero; the out overload keeps these cases apart.
        /// </summary>
        public int GetValueInt(string ACommand)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return 0;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            string[,] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
            if (result.Length > 0)
            {
                int IntRes;
                if (int.TryParse(result[0, 0], out IntRes))
                    return IntRes;
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Same shape as the int form. double.TryParse here uses the current culture, so the cell's
        /// decimal separator must match that culture or the method returns 0.
        /// </summary>
        public double GetValueDouble(string ACommand)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return 0;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            string[,] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
            if (result.Length > 0)
            {
                double DoubleRes;
                if (double.TryParse(result[0, 0], out DoubleRes))
                    return DoubleRes;
                else
                    return 0;
            }
            else
                return 0;
        }


        /// <summary>
        /// Same contract as GetValueInt, with DateTime.MinValue as the untouched value.
        /// DateTime.TryParse reads the cell using the current culture's date formats.
        /// </summary>
        public bool GetValueDateTime(string ACommand, out DateTime Value, bool APrazdnyOK = false)
        {
            Value = DateTime.MinValue;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            string[,] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[,]>(command);
            DateTime DTRes;
            if ((result.Length > 0) && DateTime.TryParse(result[0, 0], out DTRes))
            {
                Value = DTRes;
                return true;
            }
            else
                return APrazdnyOK;
        }

        /// <summary>
        /// Runs a query through TASK="SQLTABLE", whose payload is DataTable XML, and returns the
        /// loaded table. It returns null when there is no reply or the payload is empty. PrimaryKey
        /// picks the key: null sets none, "" uses the first column, text containing ';' lists
        /// several columns, and any other text names one column.
        /// </summary>
        public DataTable getSqlToTable(string ACommand, string PrimaryKey = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQLTABLE\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(ACommand));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
            int to = command.LastIndexOf('<');
            command = command.Substring(from, to - from);
            command = Tools.Decompress(command);
            // An empty payload returns null before ReadXml is tried, since ReadXml cannot load an
            // empty document.
            if (command == "") return null;
            // The text is turned back into UTF-8 bytes because ReadXml reads from a stream;
            // Position is rewound so that reading starts at the first byte.
            MemoryStream ms = new MemoryStream();
            byte[] data = Encoding.GetEncoding("utf-8").GetBytes(command);
            ms.Write(data, 0, data.Length);
            ms.Position = 0;
            DataTable result = new DataTable();
            // DataTable.ReadXml takes its columns from schema information in the payload, because
            // a standalone DataTable does not infer a schema.
            result.ReadXml(ms);
            if (PrimaryKey != null)
                if (PrimaryKey == "") { DataColumn[] keys = new DataColumn[1]; keys[0] = result.Columns[0]; result.PrimaryKey = keys; }
                else
                    if (PrimaryKey.Contains(";"))
                {
                    // Example: "ID;LINE" splits into ID and LINE, and each is looked up by name
                    // among the loaded columns.
                    string[] columnNames = PrimaryKey.Split(new char[] { ';' });
                    if (columnNames.Length > 0)
                    {
                        DataColumn[] keys = new DataColumn[columnNames.Length + 1];
                        int i = 0;
                        foreach (string columnName in columnNames)
                        {
                            keys[i++] = result.Columns[columnName];
                        }
                        result.PrimaryKey = keys;
                    }
                }
                else
                {
                    // A single name such as "ID" sets a one-column key. The Columns indexer
                    // returns null for a name the table lacks.
                    DataColumn[] keys = new DataColumn[1]; keys[0] = result.Columns[PrimaryKey]; result.PrimaryKey = keys;
                }
            return result;
        }

        /// <summary>
        /// Same request and key handling as the other getSqlToTable, but the outcome is reported as
        /// a bool. Any exception gives false, and no reply gives false. An empty payload, or a
        /// table with no rows, gives APrazdnyOK. Value remains null until a table has been loaded.
        /// </summary>
        public bool getSqlToTable(string ACommand, out DataTable Value, string PrimaryKey = null, bool APrazdnyOK = false)
        {
            Value = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                sb.Append("<REQUEST TASK=\"SQLTABLE\"");
                sb.AppendLine(" >");
                sb.AppendLine(Tools.Compress(ACommand));
                sb.AppendLine("</REQUEST>");
                string command = sb.ToString();
                command = getResponse(command);
                if (command == null) return false;
                int from = command.IndexOf('>', command.IndexOf("<RESPONSE")) + 1;
                int to = command.LastIndexOf('<');
                command = command.Substring(from, to - from);
                command = Tools.Decompress(command);
                // Here an empty payload is an empty result rather than a failure, so it returns
                // APrazdnyOK with Value still null.
                if (command == "") return APrazdnyOK;
                MemoryStream ms = new MemoryStream();
                byte[] data = Encoding.GetEncoding("utf-8").GetBytes(command);
                ms.Write(data, 0, data.Length);
                ms.Position = 0;
                DataTable dtRes = new DataTable();
                dtRes.ReadXml(ms);
                if (PrimaryKey != null)
                {
                    if (PrimaryKey == "")
                    { DataColumn[] keys = new DataColumn[1]; keys[0] = dtRes.Columns[0]; dtRes.PrimaryKey = keys; }
                    else
                        if (PrimaryKey.Contains(";"))
                    {
                        string[] columnNames = PrimaryKey.Split(new char[] { ';' });
                        if (columnNames.Length > 0)
                        {
                            DataColumn[] keys = new DataColumn[columnNames.Length + 1];
                            int i = 0;
                            foreach (string columnName in columnNames)
                            {
                                keys[i++] = dtRes.Columns[columnName];
                            }
                            dtRes.PrimaryKey = keys;
                        }
                    }
                    else
                    {
                        DataColumn[] keys = new DataColumn[1]; keys[0] = dtRes.Columns[PrimaryKey]; dtRes.PrimaryKey = keys;
                    }
                }
                Value = dtRes;
                // Value was just assigned a new table, so this is in effect a row-count test: any
                // row means true, and an empty table falls back to APrazdnyOK.
                if ((Value != null) && (Value.Rows != null) && (Value.Rows.Count > 0))
                    return true;
                else
                    return APrazdnyOK;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends a local file's text to pathRemote in a TASK="UPLOAD" request, adding DOCUMENTS="1"
        /// when documents is set. Success means the decompressed RESPONSE text is exactly "1". No
        /// reply gives false, while file, XML and decompression errors propagate to the caller.
        /// </summary>
        public bool uploadFile(string pathLocal, string pathRemote, bool documents)
        {
            // The file is read with code page 437. downloadFile, getSKzImage, getPDFresponse and
            // getOfflineDatabaseFile use the same code page to turn reply text back into bytes, so
            // characters map the same way in both directions.
            string data = File.ReadAllText(pathLocal, Encoding.GetEncoding(437));
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"UPLOAD\"");
            if (documents)
                sb.Append(" DOCUMENTS=\"1\"");
            sb.Append(" PATH=\"" + pathRemote + "\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(data));
            sb.AppendLine("</REQUEST>");
            string response = sb.ToString();
            response = getResponse(response);
            // A missing reply is the only failure turned into false before parsing; anything after
            // this throws on bad input.
            if (response == null) return false;
            XmlDocument doc = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external entities or DTDs that the
            // reply might reference.
            doc.XmlResolver = null;
            doc.LoadXml(response);
            // Takes the first RESPONSE element; InnerText joins all of its text content, which
            // here is the compressed payload.
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            response = Tools.Decompress(node.InnerText);
            return response == "1";
        }

        /// <summary>
        /// Fetches pathRemote with TASK="DOWNLOAD" and writes the decompressed text to pathLocal
        /// with code page 437, creating the file or overwriting it.
        /// </summary>
        public bool downloadFile(string pathLocal, string pathRemote, bool documents)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"DOWNLOAD\"");
            if (documents)
                sb.Append(" DOCUMENTS=\"1\"");
            sb.Append(" PATH=\"" + pathRemote + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string response = sb.ToString();
            response = getResponse(response);
            // No reply returns false before pathLocal is touched.
            if (response == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(response);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            response = Tools.Decompress(node.InnerText);
            // A decompressed payload shorter than 10 characters counts as failure and nothing is
            // written; for example, a 9-character payload returns false and leaves pathLocal as it
            // was.
            if (response.Length < 10) return false;
            // The writer is closed before the stream, and writer.Close flushes the buffered text
            // into fs.
            FileStream fs = new FileStream(pathLocal, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(fs, Encoding.GetEncoding(437));
            writer.Write(response);
            writer.Close();
            fs.Close();
            return true;
        }

        /// <summary>
        /// Lists remote files under pathRemote that match mask, adding DOCUMENTS="1" and
        /// TOPONLY="1" for the matching flags. The reply is read as XML elements, not as a
        /// compressed payload.
        /// </summary>
        public List<ListFileInfo> listFiles(string pathRemote, bool documents, string mask, bool topDirOnly)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"FILES\"");
            if (documents)
                sb.Append(" DOCUMENTS=\"1\"");
            sb.Append(" PATH=\"" + pathRemote + "\"");
            sb.Append(" MASK=\"" + mask + "\"");
            if (topDirOnly) sb.Append(" TOPONLY=\"1\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string response = sb.ToString();
            response = getResponse(response);
            // No reply gives null, the same result as a reply carrying a STATE element below.
            if (response == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(response);
            XmlNodeList nodes = doc.GetElementsByTagName("STATE");
            // Any STATE element anywhere in the reply makes the call return null. A reply with no
            // FILE elements gives an empty list instead.
            if (nodes.Count > 0) return null;
            nodes = doc.GetElementsByTagName("FILE");
            List<ListFileInfo> files = new List<ListFileInfo>();
            foreach (XmlNode fileNode in nodes)
            {
                // Each FILE element must carry NAME and SIZE. A missing attribute makes the
                // indexer return null, and the .Value access then throws.
                string name = fileNode.Attributes["NAME"].Value;
                // SIZE text is converted by Tools.parseLong1 into the long stored on ListFileInfo.
                long fileSize = Tools.parseLong1(fileNode.Attributes["SIZE"].Value);
                files.Add(new ListFileInfo() { Name = name, Size = fileSize });
            }
            return files;
        }

        /// <summary>
        /// Runs a statement with UPDATE="1" and returns the number held in the decompressed
        /// RESPONSE text, or -1 when no reply arrives. A non-numeric payload makes int.Parse throw.
        /// </summary>
        public int updSql(string command)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.Append(" UPDATE=\"1\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(command));
            sb.AppendLine("</REQUEST>");
            command = sb.ToString();
            command = getResponse(command);
            if (command == null) return -1;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            return int.Parse(command);
        }

        /// <summary>
        /// Sends an XML document through TASK="XML" and returns the decompressed RESPONSE text. No
        /// reply returns the empty string, not null.
        /// </summary>
        public string getXMLresponse(string document, string xpath = "", string user = "", string pass = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"XML\"");
            sb.Append(" APPNAME=\"" + applicationName + "\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            if ((user != null) && (user != ""))
            {
                // User and password go through SecurityElement.Escape, which replaces <, >, &, "
                // and ' with entities so they fit inside the quoted attributes. PASS is sent only
                // together with USER.
                sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
                sb.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            }
            if ((xpath != null) && (xpath != ""))
                sb.Append(" XPATH=\"" + xpath + "\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(document));
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return "";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            return command;
        }

        /// <summary>
        /// Serialises doklad into the body of a document request marked ODESLAT="1" and reads the
        /// reply back as a StavImportuDokladu. Any failure is logged through logEvent and rethrown,
        /// so callers get exceptions rather than a null result.
        /// </summary>
        public StavImportuDokladu odesliDoklad(PohodaDoklad doklad, int secToWaitForExit = 0, bool killAfter = false, bool checkDuplicity = false, string user = null, string pass = null, string dbName = null)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                sb.Append("<REQUEST TASK=\"POHODADOKLAD\"");
                sb.Append(" ODESLAT=\"1\"");
                sb.Append(" APPNAME=\"" + applicationName + "\"");
                if (Tools.valS(user))
                {
                    sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
                    sb.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
                }
                // dbName takes precedence over the databaseName field when Tools.valS accepts it.
                // If Tools.valS accepts neither, no DATABASE attribute is sent.
                if (Tools.valS(dbName))
                    sb.Append(" DATABASE=\"" + dbName + "\"");
                else
                if (Tools.valS(databaseName))
                    sb.Append(" DATABASE=\"" + databaseName + "\"");
                // MAXWAIT is sent only for a positive wait and KILLAFTER only when the flag is
                // true.
                if (secToWaitForExit > 0)
                    sb.Append(" MAXWAIT=\"" + secToWaitForExit.ToString() + "\"");
                if (killAfter)
                    sb.Append(" KILLAFTER=\"1\"");
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PohodaDoklad));
                using (StringWriter textWriter = new StringWriter())
                {
                    // XmlSerializer writes the whole document, including its own XML declaration,
                    // into the StringWriter; that text, compressed, becomes the request body.
                    serializer.Serialize(textWriter, doklad);
                    sb.AppendLine(" >");
                    sb.AppendLine(Tools.Compress(textWriter.ToString()));
                    sb.AppendLine("</REQUEST>");
                }
                string command = sb.ToString();
                command = getResponse(command);
                // A null reply reaches LoadXml and makes it throw, which the catch below logs and
                // rethrows.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(command);
                XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
                // An empty RESPONSE text becomes an exception whose message carries the whole raw
                // reply.
                if (node.InnerText.ToStringDef("") == "")
                    throw new Exception("Prázdné tělo odpovědi XML Gate! Data odpovědi: " + command);
                command = Tools.Decompress(node.InnerText);
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(StavImportuDokladu));
                return (StavImportuDokladu)serializer.Deserialize(new StringReader(command));
            }
            catch (Exception e)
            {
                // Uses the default always-log flag, so this is written whenever a logger is set; a
                // bare throw keeps the original stack trace.
                logEvent(2, "xGC", "odesliDoklad", e);
                throw;
            }
        }

        /// <summary>
        /// Sends the same kind of document request marked VYRIDIT="1", with the same rule of dbName
        /// over databaseName. It returns nothing. A missing or malformed reply surfaces only as an
        /// exception from LoadXml, from the element lookup or from Tools.Decompress.
        /// </summary>
        public void vyridDoklad(PohodaDoklad doklad, string dbName = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"POHODADOKLAD\"");
            sb.Append(" VYRIDIT=\"1\"");
            sb.Append(" APPNAME=\"" + applicationName + "\"");
            if (Tools.valS(dbName))
                sb.Append(" DATABASE=\"" + dbName + "\"");
            else  
                if (Tools.valS(databaseName))
                    sb.Append(" DATABASE=\"" + databaseName + "\"");
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PohodaDoklad));
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, doklad);
                sb.AppendLine(" >");
                sb.AppendLine(Tools.Compress(textWriter.ToString()));
                sb.AppendLine("</REQUEST>");
            }
            string command = sb.ToString();
            command = getResponse(command);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            serializer = new System.Xml.Serialization.XmlSerializer(typeof(StavImportuDokladu));
        }


        /// <summary>
        /// Sends doklad marked ODLOZIT="1", taking DATABASE only from the databaseName field. It
        /// returns true only when the first RESPONSE element has STATE="OK", and false for no reply
        /// or a missing STATE attribute; parse errors propagate.
        /// </summary>
        public bool odlozDoklad(PohodaDoklad doklad)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"POHODADOKLAD\"");
            sb.Append(" ODLOZIT=\"1\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PohodaDoklad));
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, doklad);
                sb.AppendLine(" >");
                sb.AppendLine(Tools.Compress(textWriter.ToString()));
                sb.AppendLine("</REQUEST>");
            }
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            if (node.Attributes["STATE"] != null)
            {
                return node.Attributes["STATE"].Value == "OK";
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks a login with TASK="LOGIN", always sending APPNAME and sending DATABASE only for a
        /// non-empty databaseName.
        /// </summary>
        public bool testUserLogin(string user, string pass)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"LOGIN\"");
            sb.Append(" APPNAME=\"" + applicationName + "\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
            sb.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            // STATE is read from the root element here, whereas odlozDoklad looks up the first
            // RESPONSE element.
            XmlNode node = doc.DocumentElement;
            if (node.Attributes["STATE"] != null)
            {
                return node.Attributes["STATE"].Value == "OK";
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server to run the external task numbered task, with the escaped parameters
        /// string, using the same STATE="OK" test as testUserLogin.
        /// </summary>
        public bool runExternalTask(int task, string parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"EXTERNAL\"");
            sb.Append(" ID=\"" + task.ToString() + "\"");
            sb.Append(" ARGUMENTS=\"" + SecurityElement.Escape(parameters) + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.DocumentElement;
            if (node.Attributes["STATE"] != null)
            {
                return node.Attributes["STATE"].Value == "OK";
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A call that passes only user and pass binds to the two-parameter overload, because C#
        /// prefers the candidate that needs no default arguments. This overload always sends
        /// APPNAME and DATABASE, falling back to the fields when Tools.valS rejects appName or
        /// dbName, even when those fields are empty.
        /// </summary>
        public bool testUserLogin(string user, string pass, string appName = null, string dbName = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"LOGIN\"");
            if (Tools.valS(appName))
                sb.Append(" APPNAME=\"" + appName + "\"");
            else
                sb.Append(" APPNAME=\"" + applicationName + "\"");
            if (Tools.valS(dbName))
                sb.Append(" DATABASE=\"" + dbName + "\"");
            else
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
            sb.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.DocumentElement;
            if (node.Attributes["STATE"] != null)
            {
                return node.Attributes["STATE"].Value == "OK";
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks a user with TASK="LOGIN_USER" and returns the PrihlasenyUzivatel read from JSON
        /// in the root element's decompressed text. It returns null when no reply arrives or the
        /// JSON cannot be read; XML load errors propagate.
        /// </summary>
        public PrihlasenyUzivatel overUzivatele(string user, string pass, string pin, List<int> potrebneRole = null, bool vsechnyRole = false, string appName = null, string dbName = null, int secToWaitForExit = 20)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"LOGIN_USER\"");
            if (Tools.valS(appName))
                sb.Append(" APPNAME=\"" + appName + "\"");
            else
                sb.Append(" APPNAME=\"" + applicationName + "\"");
            if (Tools.valS(dbName))
                sb.Append(" DATABASE=\"" + dbName + "\"");
            else
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            // MAXWAIT defaults to 20 here, whereas odesliDoklad sends it only when the caller asks
            // for it.
            if (secToWaitForExit > 0)
                sb.Append(" MAXWAIT=\"" + secToWaitForExit.ToString() + "\"");
            sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
            // Password and PIN go through the single-argument Tools.Encrypt rather than
            // SecurityElement.Escape. This call does not use the key field that getResponse uses.
            sb.Append(" PASS=\"" + Tools.Encrypt(pass) + "\"");
            sb.Append(" PIN=\"" + Tools.Encrypt(pin) + "\"");
            // Roles are joined by Tools.getCommaList. VSECHNYROLE carries bool.ToString, so its
            // value is "True" or "False".
            sb.Append(" POTREBNEROLE=\"" + Tools.getCommaList(potrebneRole) + "\"");
            sb.Append(" VSECHNYROLE=\"" + vsechnyRole.ToString() + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.DocumentElement;
            string ret = Tools.Decompress(node.InnerText);
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<PrihlasenyUzivatel>(ret);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a batch of print jobs as compressed JSON in a TASK="PRINT_FAST" request. DATABASE
        /// comes only from dbName, with no fallback to the databaseName field. Any exception,
        /// including a null reply reaching LoadXml, yields false, as does a root element without
        /// STATE="OK".
        /// </summary>
        public bool vytiskniDoklad(List<TiskInfo> tiskInfo, string dbName = null, string user = null, string pass = null) 
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            xml.Append("<REQUEST TASK=\"PRINT_FAST\"");
            if (Tools.valS(dbName))
                xml.Append(" DATABASE=\"" + dbName + "\"");
            if (Tools.valS(applicationName))
                xml.Append(" APPNAME=\"" + applicationName + "\"");
            if (Tools.valS(user))
            {
                xml.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
                xml.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            }
            if ((ic != null) && (ic != ""))
                xml.Append(" IC=\"" + ic + "\"");
            xml.AppendLine(" >");
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(tiskInfo);
            xml.AppendLine(Tools.Compress(data));
            xml.AppendLine("</REQUEST>");
            string command = xml.ToString();
            try
            {
                command = getResponse(command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(command);
                XmlNode node = doc.DocumentElement;
                if (node.Attributes["STATE"] != null)
                {
                    return node.Attributes["STATE"].Value == "OK";
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Prints one record with TASK="PRINT". AGENDA, RECORD_ID, REPORT_ID, COPIES and PRINTER
        /// travel as attributes, and the body is empty. The result follows the same rules as the
        /// batch overload.
        /// </summary>
        public bool vytiskniDoklad(string typDokladu, int idSestavy, int idZaznamu, int pocetKopii, string nazevTiskarny, string dbName = null, string user = null, string pass = null) 
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            xml.Append("<REQUEST TASK=\"PRINT\"");
            if (Tools.valS(dbName))
                xml.Append(" DATABASE=\"" + dbName + "\"");
            if (Tools.valS(applicationName))
                xml.Append(" APPNAME=\"" + applicationName + "\"");
            if (Tools.valS(user))
            {
                xml.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
                xml.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            }
            if ((ic != null) && (ic != ""))
                xml.Append(" IC=\"" + ic + "\"");
            xml.Append(" AGENDA=\"" + typDokladu + "\"");
            xml.Append(" RECORD_ID=\"" + idZaznamu.ToString() + "\"");
            xml.Append(" REPORT_ID=\"" + idSestavy.ToString() + "\"");
            xml.Append(" COPIES=\"" + pocetKopii.ToString() + "\"");
            xml.Append(" PRINTER=\"" + nazevTiskarny + "\"");
            xml.AppendLine(" >");
            xml.AppendLine("</REQUEST>");
            string command = xml.ToString();
            try
            {
                command = getResponse(command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(command);
                XmlNode node = doc.DocumentElement;
                if (node.Attributes["STATE"] != null)
                {
                    return node.Attributes["STATE"].Value == "OK";
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Asks for a count with ACTION="COUNT" and reads the root element's COUNT attribute. A
        /// missing reply, a missing attribute or a non-numeric value all return 0, because
        /// getResponse's null also ends up in the catch.
        /// </summary>
        public int getSKzImageCount(int id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"IMAGE\"");
            sb.Append(" APPNAME=\"" + applicationName + "\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.Append(" ACTION=\"COUNT\"");
            sb.Append(" ID=\"" + id.ToString() + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(command);
                XmlNode node = doc.DocumentElement;
                return int.Parse(node.Attributes["COUNT"].Value);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Fetches image number for id at the requested width and height, returning null unless the
        /// root element's STATE is "OK". The decompressed text is turned back into bytes with code
        /// page 437 and stored in Tag.
        /// </summary>
        public MyBitmap? getSKzImage(int id, int number, int width, int height)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"IMAGE\"");
            sb.Append(" APPNAME=\"" + applicationName + "\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.Append(" ACTION=\"IMAGE\"");
            sb.Append(" ID=\"" + id.ToString() + "\"");
            sb.Append(" NUMBER=\"" + number.ToString() + "\"");
            sb.Append(" WIDTH=\"" + width.ToString() + "\"");
            sb.Append(" HEIGHT=\"" + height.ToString() + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.DocumentElement;
            if ((node.Attributes["STATE"] == null) || (node.Attributes["STATE"].Value != "OK")) return null;
            return new MyBitmap { Tag = Encoding.GetEncoding(437).GetBytes(Tools.Decompress(node.InnerText)) };
        }

        /// <summary>
        /// Carries image data as an object; getSKzImage puts a byte array in Tag. Because it is a
        /// struct, getSKzImage returns it as MyBitmap? so that null can mean no image.
        /// </summary>
        public struct MyBitmap
        { 
            public object Tag; 
        }

        /// <summary>
        /// Passes its arguments straight to getPDFresponse and returns that method's result.
        /// </summary>
        public string generujDokladDoPDF(string agenda, int reportID, int recordID, string user = "", string pass = "")
        {
            return getPDFresponse(agenda, reportID, recordID, user, pass);
        }

        /// <summary>
        /// Requests a PDF for one record and report, and writes the decompressed payload with code
        /// page 437 to a new, randomly named .pdf file in the temp folder. It returns that path, or
        /// null when no reply arrives. Deleting the file is left to the caller.
        /// </summary>
        public string getPDFresponse(string agenda, int reportID, int recordID, string user = "", string pass = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"PDF\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            if ((applicationName != null) && (applicationName != ""))
            {
                sb.Append(" APPNAME=\"" + applicationName + "\"");
            }
            // This test compares only against the empty string, so the default "" skips the
            // credentials.
            if (user != "")
            {
                sb.Append(" USER=\"" + SecurityElement.Escape(user) + "\"");
                sb.Append(" PASS=\"" + SecurityElement.Escape(pass) + "\"");
            }
            if ((ic != null) && (ic != ""))
                sb.Append(" IC=\"" + ic + "\"");
            sb.Append(" AGENDA=\"" + agenda + "\"");
            sb.Append(" RECORD_ID=\"" + recordID.ToString() + "\"");
            sb.Append(" REPORT_ID=\"" + reportID.ToString() + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            string PDFfile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".pdf");
            System.IO.File.WriteAllText(PDFfile, command, Encoding.GetEncoding(437));
            return PDFfile;
        }


        /// <summary>
        /// Asks for details of device's offline data with ACTION="INFO" and returns the RESPONSE
        /// element's SIZE attribute as parsed by Tools.parseDouble, or -1 when no reply arrives.
        /// </summary>
        public double getOfflineDatabaseSize(string device)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"OFFLINE\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.Append(" ACTION=\"INFO\"");
            sb.Append(" DEVICE=\"" + device + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return -1;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            return Tools.parseDouble(node.Attributes["SIZE"].Value);
        }


        /// <summary>
        /// Downloads device's offline data with ACTION="DATA" and saves the decompressed text with
        /// code page 437. It returns the saved path, or null when no reply arrives.
        /// </summary>
        public string getOfflineDatabaseFile(string device)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"OFFLINE\"");
            if ((databaseName != null) && (databaseName != ""))
            {
                sb.Append(" DATABASE=\"" + databaseName + "\"");
            }
            sb.Append(" ACTION=\"DATA\"");
            sb.Append(" DEVICE=\"" + device + "\"");
            sb.AppendLine(" >");
            sb.AppendLine("</REQUEST>");
            string command = sb.ToString();
            command = getResponse(command);
            if (command == null) return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            // GetTempFileName creates an empty file and returns its name. Appending .sdf gives a
            // separate path, which WriteAllText creates or overwrites.
            string offlineFile = System.IO.Path.GetTempFileName() + ".sdf";
            System.IO.File.WriteAllText(offlineFile, command, Encoding.GetEncoding(437));
            return offlineFile;
        }


        /// <summary>
        /// Builds the same UPDATE="1" request as updSql and returns the same results: the number
        /// parsed from the reply, -1 when no reply arrives, and an exception for a non-numeric
        /// payload.
        /// </summary>
        public int updateSqlQuery(string command)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append("<REQUEST TASK=\"SQL\"");
            sb.Append(" UPDATE=\"1\"");
            sb.AppendLine(" >");
            sb.AppendLine(Tools.Compress(command));
            sb.AppendLine("</REQUEST>");
            command = sb.ToString();
            command = getResponse(command);
            if (command == null) return -1;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(command);
            XmlNode node = doc.GetElementsByTagName("RESPONSE")[0];
            command = Tools.Decompress(node.InnerText);
            return int.Parse(command);
        }
    }
}
