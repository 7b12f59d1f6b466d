/*
 * Each test copies the built welvinex.exe, its DLLs and a stub AutoKeil.exe into a fresh folder
 * under a per-instance temp root, then stages an update there as a marker file plus a zip. Serve
 * starts a python server whose URL becomes the app's http_proxy, and Run drives the app under mono
 * until it exits, pressing Return through one shared xdotool process. The tests then check which
 * files were deleted, extracted or kept, and whether AutoKeil.exe was started. Dispose kills the
 * last server and deletes the whole temp root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Ionic.Zip;
using Xunit;

namespace welvinex.Tests {
    // Runs the built welvinex.exe under Mono as its users do, in a temporary install folder, against stubs/.
    public class UpdaterTests : IDisposable {
        /// <summary>
        /// The test output folder; Install copies welvinex.exe and every DLL from here, so the
        /// build must place them side by side.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Four levels up from Bin, holding AutoKeil.exe, listdel_server.py and
        /// updates.example.pem.
        /// </summary>
        static readonly string Stubs = Path.Combine(Bin, "../../../../stubs");
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own root and install folders
        /// never collide.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "welvinex-" + Guid.NewGuid());
        /// <summary>
        /// Only the process from the latest Serve call; Dispose kills just that one.
        /// </summary>
        Process server;

        public void Dispose() {
            if (server != null) server.Kill();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// File.Copy here does not overwrite, so calling Install twice with the same name throws.
        /// </summary>
        string Install(string name) {
            string dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            foreach (string f in Directory.GetFiles(Bin, "*.dll")) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            File.Copy(Path.Combine(Bin, "welvinex.exe"), Path.Combine(dir, "welvinex.exe"));
            File.Copy(Path.Combine(Stubs, "AutoKeil.exe"), Path.Combine(dir, "AutoKeil.exe"));
            return dir;
        }

        // A downloaded update: the marker and a zip with GBK entry names, padded to the given size.
        static void Stage(string dir, int size) {
            File.WriteAllText(Path.Combine(dir, "updatedownok.ini"), "");
            // The gbk encoding with AlternateEncodingUsage.Always writes entry names such as
            // 深木说明.txt as GBK bytes, so the app's extraction of non-ASCII names is exercised.
            using (ZipFile zip = new ZipFile(Encoding.GetEncoding("gbk"))) {
                zip.AlternateEncodingUsage = ZipOption.Always;
                // No compression, so the zip's size follows size: 1000000 zero bytes give a zip of
                // about a megabyte, 1000 give about a kilobyte, which
                // SmallZip_KeepsMarkersAndDeletesNothing relies on.
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                zip.AddEntry("深木说明.txt", "新版");
                // Carries "from zip" so AppliesStagedUpdate can check that the installed keep.txt
                // still reads "old".
                zip.AddEntry("keep.txt", "from zip");
                zip.AddEntry("pad.bin", new byte[size]);
                zip.Save(Path.Combine(dir, "updatetemp.zip"));
            }
        }

        string Serve(params string[] list) {
            // Standard output is redirected so the port the script prints on its first line can be
            // read; the list files follow the "0" argument.
            var psi = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "listdel_server.py") + "\" 0 " + string.Join(" ", list)) { UseShellExecute = false, RedirectStandardOutput = true };
            server = Process.Start(psi);
            // ReadLine blocks until the script prints its port, so a server that prints nothing
            // hangs the test.
            return "http://127.0.0.1:" + server.StandardOutput.ReadLine();
        }

        // One xdotool for all runs: Xvfb may drop a client that connects while another does.
        static Process keys;
        // Mono's trust store for the runs, holding the stand-in server's test certificate.
        static readonly string Config = Path.Combine(Path.GetTempPath(), "welvinex-config");

        // Starts welvinex.exe and presses Return on each message box until it exits.
        static void Run(string dir, string proxy) {
            if (keys == null) {
                keys = Process.Start(new ProcessStartInfo("xdotool", "-") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                // The reply to getdisplaygeometry is read only to wait until xdotool is connected
                // to the display before any key is sent.
                keys.StandardInput.WriteLine("getdisplaygeometry");
                keys.StandardOutput.ReadLine();
                // cert-sync --user with XDG_CONFIG_HOME set to Config puts the certificate in a
                // store under Config; each run sets the same variable so mono finds it.
                var sync = new ProcessStartInfo("cert-sync", "--user \"" + Path.Combine(Stubs, "updates.example.pem") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                sync.EnvironmentVariables["XDG_CONFIG_HOME"] = Config;
                Process.Start(sync).WaitForExit();
            }
            var psi = new ProcessStartInfo("mono", "welvinex.exe") { WorkingDirectory = dir, UseShellExecute = false };
            // MONO_IOMAP=all makes Mono match file paths case-insensitively and accept
            // backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["http_proxy"] = proxy;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Config;
            using (Process p = Process.Start(psi)) {
                // Waits up to 120 × 500 ms, about a minute, sending Return after each half second
                // the app is still running.
                for (int i = 0; i < 120 && !p.WaitForExit(500); i++) {
                    keys.StandardInput.WriteLine("key Return");
                }
                // A run that outlived the loop is killed so it does not linger; the assertion then
                // demands exit code 0.
                if (!p.HasExited) p.Kill();
                Assert.True(p.HasExited && p.ExitCode == 0, "welvinex did not exit by itself");
            }
        }

        static bool Has(string dir, string name) {
            return File.Exists(Path.Combine(dir, name)) || Directory.Exists(Path.Combine(dir, name));
        }

        /// <summary>
        /// A missing AutoKeil.log shows that AutoKeil.exe was never started.
        /// </summary>
        static void AssertStagedUpdateKept(string dir) {
            Assert.True(Has(dir, "updatedownok.ini") && Has(dir, "updatetemp.zip") && Has(dir, "old.txt"));
            Assert.False(Has(dir, "AutoKeil.log"));
        }

        [Fact]
        public void AppliesStagedUpdate() {
            string dir = Install("app");
            // The served list is expected to delete olddir and old.txt, spare keepdir, nopub_data
            // and is_simu.ini, and leave the installed keep.txt at "old" although the zip holds a
            // newer one.
            foreach (string d in new[] { "olddir", "keepdir", "nopub_data" }) Directory.CreateDirectory(Path.Combine(dir, d));
            foreach (string f in new[] { "old.txt", "keep.txt", "is_simu.ini" }) File.WriteAllText(Path.Combine(dir, f), "old");
            Stage(dir, 1000000);
            // A copy of /bin/sleep named AutoKeil runs for 60 s outside dir; it must be gone
            // within 1 s after Run, so the app closes a running process of that name.
            string autokeil = Path.Combine(root, "AutoKeil");
            File.Copy("/bin/sleep", autokeil);
            Process running = Process.Start(autokeil, "60");
            Run(dir, Serve());
            Assert.True(running.WaitForExit(1000), "running AutoKeil not closed");
            Assert.False(Has(dir, "old.txt") || Has(dir, "olddir"), "listed entries not deleted");
            Assert.True(Has(dir, "keepdir") && Has(dir, "nopub_data") && Has(dir, "is_simu.ini"), "spared entries deleted");
            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "keep.txt")));
            Assert.Equal("新版", File.ReadAllText(Path.Combine(dir, "深木说明.txt")));
            Assert.False(Has(dir, "updatedownok.ini") || Has(dir, "updatetemp.zip"), "markers left");
            // Polls up to 20 × 100 ms, about 2 s, for the started AutoKeil.exe to write its log.
            for (int i = 0; i < 20 && !Has(dir, "AutoKeil.log"); i++) System.Threading.Thread.Sleep(100);
            Assert.True(Has(dir, "AutoKeil.log"), "AutoKeil.exe not started");
        }

        [Fact]
        public void AppliesUpdate_InShenmuV2Folder_DeletesUnlistedFiles() {
            // In a folder named 深木V2, other.txt, which no list names, is expected to be deleted.
            string dir = Install("深木V2");
            File.WriteAllText(Path.Combine(dir, "other.txt"), "old");
            Stage(dir, 1000000);
            Run(dir, Serve());
            Assert.False(Has(dir, "other.txt"));
            Assert.True(Has(dir, "深木说明.txt"));
        }

        [Fact]
        public void WithoutMarkerPair_ChangesNothing() {
            string dir = Install("app");
            Stage(dir, 1000000);
            // Leaves only the zip, so nothing may be extracted or started.
            File.Delete(Path.Combine(dir, "updatedownok.ini"));
            Run(dir, Serve());
            Assert.True(Has(dir, "updatetemp.zip"));
            Assert.False(Has(dir, "深木说明.txt") || Has(dir, "AutoKeil.log"));
        }

        [Fact]
        public void WithoutServerOrValidList_KeepsStagedUpdate() {
            string dir = Install("app");
            File.WriteAllText(Path.Combine(dir, "old.txt"), "old");
            Stage(dir, 1000000);
            // Nothing listens on port 1, so the request fails and the staged update must survive.
            Run(dir, "http://127.0.0.1:1");
            AssertStagedUpdateKept(dir);
            string list = Path.Combine(root, "nolist.txt");
            // A list file with this content is served; the app must not accept it, so the staged
            // update must survive again.
            File.WriteAllText(list, "old.txt 1 olddir 0");
            Run(dir, Serve(list));
            AssertStagedUpdateKept(dir);
        }

        [Fact]
        public void SmallZip_KeepsMarkersAndDeletesNothing() {
            string dir = Install("app");
            File.WriteAllText(Path.Combine(dir, "old.txt"), "old");
            // A zip of about a kilobyte must not be applied.
            Stage(dir, 1000);
            Run(dir, Serve());
            AssertStagedUpdateKept(dir);
        }

        [Fact]
        public void GetMD5HashFromFile() {
            string file = Path.Combine(Directory.CreateDirectory(root).FullName, "abc.txt");
            File.WriteAllText(file, "abc");
            // Known MD5 of the bytes "abc"; WriteAllText writes UTF-8 without a BOM, so the file
            // holds exactly those three bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Form1.GetMD5HashFromFile(file));
            // Assert.Throws requires the exact type, so a missing file must raise a plain
            // Exception with this message prefix.
            Exception ex = Assert.Throws<Exception>(() => Form1.GetMD5HashFromFile(file + ".missing"));
            Assert.StartsWith("GetMD5HashFromFile() fail,error:", ex.Message);
        }
    }
}
