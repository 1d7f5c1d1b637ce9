/*
 * Tests cBackup both ways it sends files: one test sends to an in-process BackupServer and checks
 * what arrives on each run, and one test uploads a zip over FTP and reads it back with
 * FtpWebRequest. Both tests build the same temporary folder of two logs and a configuration
 * holding a password element. Both check that the address reaches the copy and the password value
 * does not.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using BackupServerStub;
using TorteFen;
using Xunit;

#pragma warning disable SYSLIB0014 // FtpWebRequest: read the zip back the way cBackup sent it

namespace GarbeBex.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Every call gets its own GUID folder with an empty logs subfolder.
        /// </summary>
        private static string NovaSlozka()
        {
            string dir = Path.Combine(Path.GetTempPath(), "garbebex-backup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "logs"));
            return dir;
        }

        [Fact]
        public void Backup_SendsBothFilesThenOnlyTheChangedOne_BlanksPasswords()
        {
            string dir = NovaSlozka(), logs = Path.Combine(dir, "logs"), conf = Path.Combine(dir, "config.xml");
            File.WriteAllText(Path.Combine(logs, "a.log"), "první");
            File.WriteAllText(Path.Combine(logs, "b.log"), "druhý");
            File.WriteAllText(conf, "<cConfiguration><XGateAdresa>127.0.0.1</XGateAdresa><_HesloNastaveni>tajne</_HesloNastaveni></cConfiguration>");
            // The server stores what it receives under dir/server; Prijato lists the stored paths
            // in arrival order.
            using var server = new BackupServer(Path.Combine(dir, "server"));
            string url = server.Start();
            // A new cBackup is built for each run, so skipping unchanged files on the second run
            // cannot come from state kept in this object.
            cBackup Zaloha()
            {
                var b = new cBackup("12345678", "GarbeBex", null, url);
                b.AddFileOrDir(logs, "*.log");
                b.AddMainConfiguration(conf);
                return b;
            }
            // Reads the newest stored copy whose path ends with the file name, so after a resend
            // it returns the changed content.
            string Ulozeny(string cesta) => File.ReadAllText(server.Prijato.Last(p => p.EndsWith(Path.GetFileName(cesta))));

            Assert.Equal("", Zaloha().Backup());
            // Three files arrive on the first run: both logs and the configuration.
            Assert.Equal(3, server.Prijato.Count);
            Assert.Equal("první", Ulozeny("a.log"));
            Assert.Contains("<XGateAdresa>127.0.0.1</XGateAdresa>", Ulozeny(conf));
            Assert.DoesNotContain("tajne", Ulozeny(conf));

            File.WriteAllText(Path.Combine(logs, "b.log"), "druhý, změněný");
            // The write time is moved a minute forward so that it differs from the time recorded
            // on the first run.
            File.SetLastWriteTime(Path.Combine(logs, "b.log"), DateTime.Now.AddMinutes(1));
            Assert.Equal("", Zaloha().BackupAsync().Result);
            // Only b.log is added, giving four received files.
            Assert.Equal(4, server.Prijato.Count);
            Assert.EndsWith("b.log", server.Prijato[3]);
            Assert.Equal("druhý, změněný", Ulozeny("b.log"));

            // podsložka adresáře zálohovaného do cílové složky "zaloha" leží v zaloha/sub
            Directory.CreateDirectory(Path.Combine(dir, "data", "sub"));
            File.WriteAllText(Path.Combine(dir, "data", "sub", "c.txt"), "třetí");
            var podslozka = new cBackup("12345678", "GarbeBex", null, url);
            // The third argument names the target folder, under which the subfolder structure is
            // kept.
            podslozka.AddFileOrDir(Path.Combine(dir, "data"), "*.txt", "zaloha");
            Assert.Equal("", podslozka.Backup());
            Assert.EndsWith(Path.Combine("GarbeBex", "zaloha", "sub", "c.txt"), server.Prijato.Last());
            Directory.Delete(dir, true);
        }

        /// <summary>FTP server: vsftpd that .ci/run starts on 127.0.0.1:21 (anonymous, writable folder "upload"), or $GARBEBEX_FTP (host:port).</summary>
        [Fact]
        public void BackupZip_ArrivesOverFtp()
        {
            string dir = NovaSlozka(), logs = Path.Combine(dir, "logs"), conf = Path.Combine(dir, "config.xml");
            File.WriteAllText(Path.Combine(logs, "a.log"), "první");
            File.WriteAllText(Path.Combine(logs, "b.log"), "druhý");
            File.WriteAllText(conf, "<cConfiguration><XGateAdresa>127.0.0.1</XGateAdresa><_HesloNastaveni>tajne</_HesloNastaveni></cConfiguration>");
            // GARBEBEX_FTP, if set, replaces the default host and port.
            string ftp = Environment.GetEnvironmentVariable("GARBEBEX_FTP") ?? "127.0.0.1:21";
            // The random suffix lets the listing below pick out the zip from this run only.
            string program = "GarbeBexTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var zaloha = new cBackup(program, ftp, "anonymous", "test@garbebex", "upload", -1, true);
            zaloha.AddFileOrDir(logs, "*.log");
            zaloha.AddMainConfiguration(conf);

            Assert.Equal("", zaloha.BackupZip());

            var list = (FtpWebRequest)WebRequest.Create($"ftp://{ftp}/upload/");
            list.Method = WebRequestMethods.Ftp.ListDirectory;
            string jmeno;
            using (var r = new StreamReader(list.GetResponse().GetResponseStream()))
                jmeno = r.ReadToEnd().Split('\n').Select(x => Path.GetFileName(x.Trim())).Single(x => x.StartsWith(program + "_") && x.EndsWith(".zip"));
            var get = (FtpWebRequest)WebRequest.Create($"ftp://{ftp}/upload/{jmeno}");
            get.Method = WebRequestMethods.Ftp.DownloadFile;
            var ms = new MemoryStream();
            using (var resp = get.GetResponse())
                resp.GetResponseStream().CopyTo(ms);
            using var zip = new ZipArchive(ms);
            // Entries are looked up by the full local path of each file, which is how the zip
            // names them.
            foreach (var (soubor, text) in new[] { ("a.log", "první"), ("b.log", "druhý") })
                using (var r = new StreamReader(zip.GetEntry(Path.Combine(logs, soubor)).Open()))
                    Assert.Equal(text, r.ReadToEnd());
            // The configuration entry is also named by its full path; its password value must be
            // blank in the copy.
            string nastaveni = new StreamReader(zip.GetEntry(conf).Open()).ReadToEnd();
            Assert.Contains("<XGateAdresa>127.0.0.1</XGateAdresa>", nastaveni);
            Assert.DoesNotContain("tajne", nastaveni);
            Directory.Delete(dir, true);
        }
    }
}
