/*
 * Tests the batch export functions that write e-commerce data as CSV files on the server or upload
 * them over SFTP. The constructor resets the host, empties a temp directory and registers two
 * pages of delta rows, with two rows and then one. A theory runs five export functions on these
 * rows and checks the per-page files and the transfer calls. Another test checks that a leading
 * constant column is dropped. The last test uploads to an SSH server that a nested class starts on
 * this machine and stops on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Noris.Srv;
using NorisHost;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's batch export of e-commerce data into CSV files on the server and over SFTP.</summary>
    public class HoneywellExportTests
    {
        /// <summary>
        /// Every test uses the same directory, so the constructor deletes and recreates it, and
        /// each test finds only its own files.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "h005-export");

        public HoneywellExportTests()
        {
            Reset();
            if (Directory.Exists(_Dir)) Directory.Delete(_Dir, true);
            Directory.CreateDirectory(_Dir);
            // The two registrations answer the first page (OFFSET 0) and the second (OFFSET 2)
            // when the page size is 2. The values hold a ';' and a line break to test escaping.
            Rows("_delta] ORDER BY 1 OFFSET 0 ROWS", "kod,string,nazev,string,cena,decimal", new object[] { "P1", "Čerpadlo; velké", 10.5m }, new object[] { "P2", "Ventil", 2m });
            Rows("_delta] ORDER BY 1 OFFSET 2 ROWS", "kod,string,nazev,string,cena,decimal", new object[] { "P3", "Hadice" + Environment.NewLine + "modrá", 1m });
        }

        private static string[] Lines(string path) => File.ReadAllLines(path);

        [Theory]
        [InlineData("ExportBatchFileCustomersCwl", "ExportBatchFileCustomers")]
        [InlineData("ExportBatchFileProductsCwl", "ExportBatchFileProducts")]
        [InlineData("ExportBatchFileInventoryCwl", "ExportBatchFileInventory")]
        [InlineData("ExportBatchFilePromPricingCwl", "ExportBatchFilePromPricing")]
        [InlineData("ExportBatchFileCwbabCwl", "ExportBatchFileCwbab")]
        public void ExportBatchFile_WritesTheDeltaRowsIntoServerCsvFilesOfAPageEach(string cowley, string function)
        {
            // Params comes from Stand and builds the job's parameters from "name=value" texts.
            // Here the export is saved on the server only, with no SFTP.
            Host.Call(cowley, function, null, Params("data_code=PRODUCTS_EX", "data_header_line=kod;nazev;cena", "data_number_of_rows=2",
                "sftp_use=N", "server_save_files=A", "server_file_path=" + Path.Combine(_Dir, "out.csv")));

            // Sorted by name, so the file of the first page, ending _00001, comes first.
            string[] files = Directory.GetFiles(_Dir).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Matches(@"out_Delta_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_CZENG_00001\.csv$", files[0]);
            // The ';' inside a name would split the field, so it comes out as ','. Decimal 10.5 is
            // written with a dot.
            Assert.Equal(new[] { "kod;nazev;cena", "P1;Čerpadlo, velké;10.5", "P2;Ventil;2" }, Lines(files[0]));
            // The line break inside "Hadice…modrá" does not split the row, so the file stays one
            // line per row.
            Assert.Equal(new[] { "kod;nazev;cena", "P3;Hadice  modrá;1" }, Lines(files[1]));
            Assert.Contains(Database.Statements, s => s.StartsWith("SELECT * FROM [ADIGlobal_EE_eComm].[dbo].[PRODUCTS_EX_delta] ORDER BY 1 OFFSET 2 ROWS FETCH NEXT 2 ROWS ONLY"));
            // Takes the text after "-- " up to the first ',' of each transfer call. The first call
            // carries @start='A' and the second @start='N'.
            Assert.Equal(new[] { "@start='A'", "@start='N'" }, Database.Statements.Where(s => s.StartsWith("EXEC lcs.EComm_Transfer_22")).Select(s => s.Split(new[] { "-- " }, StringSplitOptions.None)[1].Split(',')[0]));
        }

        [Fact]
        public void ExportBatchFileCusPricing_LeavesOutTheConstantColumnItsQueryPutsFirst()
        {
            // The query built from data_db "db.dbo" and data_code "PRICES_CZ" returns a constant
            // first column c. With data_start_column_index 1, the job skips it.
            Rows("SELECT 1, * FROM [db].[dbo].[PRICES_CZ]", "c,int,kod,string,cena,decimal", new object[] { 1, "P1", 3m });

            Host.Call("ExportBatchFileCusPricingCwl", "ExportBatchFileCusPricing", null, Params("data_code=PRICES_CZ", "data_db=db.dbo", "full_export=A", "data_start_column_index=1",
                "sftp_use=N", "server_save_files=A", "server_file_path=" + Path.Combine(_Dir, "ceny.csv")));

            string file = Directory.GetFiles(_Dir).Single();
            Assert.Matches(@"ceny_Full_.*_CZ\.csv$", file);
            // No data_header_line is given, so the header line is empty and only kod and cena
            // follow.
            Assert.Equal(new[] { "", "P1;3" }, Lines(file));
        }

        [Fact]
        public void ExportBatchFile_UploadsTheFileToTheSftpServer()
        {
            using (SftpServer server = new SftpServer())
            {
                string target = Path.Combine(_Dir, "sftp", "out.csv");
                Directory.CreateDirectory(Path.GetDirectoryName(target));

                // Only SFTP settings are passed. The client key is authorized for any user of this
                // sshd, so the current user name works, and the upload goes to a path on this same
                // disk.
                Host.Call("ExportBatchFileProductsCwl", "ExportBatchFileProducts", null, Params("data_code=PRODUCTS_CZ", "data_header_line=kod;nazev;cena",
                    "sftp_host=127.0.0.1", "sftp_port=" + server.Port, "sftp_username=" + Environment.UserName, "sftp_private_key_path=" + server.ClientKey, "sftp_file_path=" + target));

                string uploaded = Directory.GetFiles(Path.GetDirectoryName(target)).Single();
                Assert.Matches(@"out_Delta_.*_CZ\.csv$", uploaded);
                Assert.Equal(new[] { "kod;nazev;cena", "P1;Čerpadlo, velké;10.5", "P2;Ventil;2" }, Lines(uploaded));
            }
        }

        /// <summary>An SSH server (Debian's openssh-server) on this machine, for the test's user with a key made for it.</summary>
        private sealed class SftpServer : IDisposable
        {
            private readonly Process _Process;
            /// <summary>
            /// A directory separate from the export one, because that one is wiped by each test's
            /// constructor.
            /// </summary>
            private readonly string _Dir = Path.Combine(Path.GetTempPath(), "h005-sshd");

            public int Port { get; }
            public string ClientKey => Path.Combine(_Dir, "client");

            public SftpServer()
            {
                if (Directory.Exists(_Dir)) Directory.Delete(_Dir, true);
                Directory.CreateDirectory(_Dir);
                // sshd needs /run/sshd to exist before it starts.
                Directory.CreateDirectory("/run/sshd");
                KeyGen("host");
                KeyGen("client");
                // The client's public key becomes the authorized_keys file that the config below
                // points at.
                File.Copy(ClientKey + ".pub", Path.Combine(_Dir, "authorized_keys"));
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                // Binding to port 0 lets the OS pick a free port, which is read here and then
                // released for sshd to use.
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                // Listens on loopback only, allows key login only, and serves SFTP in-process.
                // StrictModes is off so sshd doesn't check permissions on the temp files.
                File.WriteAllLines(Path.Combine(_Dir, "sshd_config"), new[]
                {
                    "Port " + Port, "ListenAddress 127.0.0.1", "HostKey " + Path.Combine(_Dir, "host"), "AuthorizedKeysFile " + Path.Combine(_Dir, "authorized_keys"),
                    "PasswordAuthentication no", "StrictModes no", "UsePAM no", "PermitRootLogin prohibit-password", "PidFile " + Path.Combine(_Dir, "pid"),
                    "Subsystem sftp internal-sftp"
                });
                // With -D, sshd stays in the foreground, so this process is the server and Dispose
                // can kill it. With -e, its log goes to the redirected stderr.
                _Process = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + Path.Combine(_Dir, "sshd_config")) { UseShellExecute = false, RedirectStandardError = true });
                // Tries to connect up to 50 times, 100 ms apart, about five seconds in all, and
                // returns on the first connection that succeeds.
                for (int i = 0; i < 50; i++)
                {
                    try { using (new TcpClient("127.0.0.1", Port)) return; }
                    catch (SocketException) { System.Threading.Thread.Sleep(100); }
                }
                // sshd never accepted a connection, so its log goes into the exception message.
                throw new InvalidOperationException("sshd did not start: " + _Process.StandardError.ReadToEnd());
            }

            private void KeyGen(string name)
            {
                // Makes an ed25519 key pair at name and name.pub with no passphrase, and waits so
                // the files exist before they are used.
                using (Process p = Process.Start(new ProcessStartInfo("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Path.Combine(_Dir, name)) { UseShellExecute = false }))
                    p.WaitForExit();
            }

            public void Dispose()
            {
                // Only kills sshd if it is still running. The temp directory stays until the next
                // server deletes it.
                if (!_Process.HasExited) _Process.Kill();
                _Process.Dispose();
            }
        }
    }
}
