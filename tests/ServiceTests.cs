/*
 * Tests the SQL Server check, the SafeStart hardening and the UrlCron setup against service states
 * held as registry values. SetServices replaces the whole state key with the given name and status
 * pairs. Each test then checks the states and settings by reading the registry back.
 */
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace InstallTools.Tests
{
    /// <summary>
    /// The jobs that go through the service manager: the SQL Server check, the hardening and UrlCron.
    /// </summary>
    public class ServiceTests
    {
        private const string States = @"SYSTEM\CurrentControlSet\Control\ServiceStates";

        private static void SetServices(params string[] nameAndStatus)
        {
            // The key is deleted first so that services from an earlier test do not remain.
            Registry.LocalMachine.DeleteSubKeyTree(States, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(States))
            {
                for (int i = 0; i < nameAndStatus.Length; i += 2)
                {
                    key.SetValue(nameAndStatus[i], nameAndStatus[i + 1]);
                }
            }
        }

        private static object Read(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key.GetValue(name);
            }
        }

        [Fact]
        public void SqlServerCheckLooksForMssqlserver()
        {
            SetServices("IISADMIN", "Running");
            Assert.False(CheckDbNet.IsServiceInstalled());
            // MSSQLSERVER counts as installed even while it is Stopped, because only its presence
            // is checked.
            SetServices("IISADMIN", "Running", "MSSQLSERVER", "Stopped");
            Assert.True(CheckDbNet.IsServiceInstalled());
        }

        [Fact]
        public void SafeStartOpensTheFirewallAndStopsSharing()
        {
            SetServices("MpsSvc", "Stopped", "LanmanServer", "Running", "lmhosts", "Running");
            const string services = @"SYSTEM\CurrentControlSet\services\";
            const string rules = services + @"SharedAccess\Parameters\FirewallPolicy\FirewallRules";
            // The service keys and the firewall rules key are created beforehand, so SafeStart has
            // keys to write its Start values and rules into.
            foreach (string name in new[] { "MpsSvc", "LanmanServer", "lmhosts", rules.Substring(services.Length) })
            {
                Registry.LocalMachine.CreateSubKey(services + name).Close();
            }
            SafeGuize.Ports = "3390";
            SafeGuize.Iisport = "8080";
            SafeGuize.SafeStart();
            Assert.Equal("Running", Read(States, "MpsSvc"));
            Assert.Equal("Stopped", Read(States, "LanmanServer"));
            Assert.Equal("Stopped", Read(States, "lmhosts"));
            // Along with their new states, the firewall service gets a Start value of 2 and the
            // two sharing services get 4.
            Assert.Equal(2, Read(services + "MpsSvc", "Start"));
            Assert.Equal(4, Read(services + "LanmanServer", "Start"));
            Assert.Equal(4, Read(services + "lmhosts", "Start"));
            // The remote port 3390 goes into both remote desktop rules, and port 8080 goes into
            // the HTTP rule, each as an LPort field.
            Assert.Contains("|LPort=3390|", (string)Read(rules, "RemoteDesktop-In-TCP"));
            Assert.Contains("|LPort=3390|", (string)Read(rules, "RemoteDesktop-UserMode-In-TCP"));
            Assert.Contains("|LPort=8080|", (string)Read(rules, "IIS-WebServerRole-HTTP-In-TCP"));
        }

        [Fact]
        public void CronIsRebuiltWithoutTheServiceAndAppendedWithIt()
        {
            string path = HelperTests.NewFolder();
            string cron = Path.Combine(path, "cron.ini");
            File.WriteAllText(cron, "old");
            // With no UrlCron service registered, the old cron.ini content is replaced by the
            // three IDCSystem lines.
            SetServices();
            UrlCronHelper.Writecron(path, "example.com:80", "IDCSystem");
            Assert.Equal(new[] { "5 http://example.com:80/process.aspx?c=sendmessages", "10 http://example.com:80/process.aspx?c=checkservicestatus", "10 http://example.com:80/process.aspx?c=runservicetask" }, File.ReadAllLines(cron));
            SetServices("UrlCron", "Running");
            // Once UrlCron is present, the RDataCenter lines are appended: 3 + 4 = 7 lines, with
            // the first new line at index 3 and the last at index 6.
            UrlCronHelper.Writecron(path, "example.com:80", "RDataCenter");
            string[] lines = File.ReadAllLines(cron);
            Assert.Equal(7, lines.Length);
            Assert.Equal("5 http://example.com:80/process.aspx?c=runtask", lines[3]);
            Assert.Equal("300 http://example.com:80/process.aspx?c=backgroudtask", lines[6]);
        }

        [Fact]
        public void InstallUrlCronUnpacksWritesCronAndStartsTheService()
        {
            string path = HelperTests.NewFolder();
            SetServices("UrlCron", "Stopped");
            // Serves a UrlCron.zip that holds two batch files; afterwards the files must be
            // unpacked, the zip removed, cron.ini written and the Stopped service started.
            using (new PackageServer("UrlCron", "install.bat", "sc create UrlCron", "on.bat", "net start UrlCron"))
            {
                UrlCronHelper.InstallUrlCron(path, "http://example.com:80", "IDCSystem");
            }
            Assert.True(File.Exists(Path.Combine(path, "on.bat")));
            Assert.False(File.Exists(Path.Combine(path, "UrlCron.zip")));
            Assert.Contains("10 http://example.com:80/process.aspx?c=runservicetask", File.ReadAllText(Path.Combine(path, "cron.ini")));
            Assert.Equal("Running", Read(States, "UrlCron"));
        }

        [Fact]
        public void RunOnStartsAStoppedUrlCronService()
        {
            SetServices("UrlCron", "Stopped");
            // RunON has the click-handler signature, so the test passes a null sender, and it must
            // bring a Stopped UrlCron to Running.
            UrlCronHelper.RunON(null, EventArgs.Empty);
            Assert.Equal("Running", Read(States, "UrlCron"));
        }
    }
}
