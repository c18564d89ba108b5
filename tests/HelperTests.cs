/*
 * Tests the helpers that read or write the registry, files and generated values directly. Parallel
 * runs are switched off for the whole assembly because tests in several classes rewrite the same
 * HKLM keys and reuse port 8000. Each test sets up its own keys or temp folder first.
 */
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallTools.Tests
{
    /// <summary>
    /// The helpers that need no stand-in: generated values, web.config, bindings, the registry checks.
    /// </summary>
    public class HelperTests
    {
        internal static string NewFolder()
        {
            // Each call makes a fresh GUID-named temp folder, which keeps the tests from seeing
            // each other's files; the folders are not removed afterwards.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void RandomStrHasOneAtAmongTheFirstSixteenOnlyWithSpecialCharacters()
        {
            CommonHelper common = new CommonHelper();
            // The default call gives 32 characters with exactly one '@', placed within the first
            // 16; passing false gives 32 characters with no '@'.
            string pwd = common.GetRandomStr();
            Assert.Equal(32, pwd.Length);
            Assert.Single(pwd, c => c == '@');
            Assert.InRange(pwd.IndexOf('@'), 0, 15);
            string key = common.GetRandomStr(false);
            Assert.Equal(32, key.Length);
            Assert.DoesNotContain("@", key);
        }

        [Fact]
        public void ModifyWebConfigReplacesTheTemplateLinesThenPatchesWebConfig()
        {
            string path = NewFolder();
            // In phase one, a template holding the placeholder key and a default connection string
            // is present, so web.config is produced from it and the template is deleted.
            File.WriteAllText(Path.Combine(path, "sample.web.config"), "<appSettings>\n<add key=\"enKey\" value=\"加密Key\"/>\n<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog=xensystem;User ID=sa;password=88888888\"/>\n</appSettings>");
            Assert.True(CommonHelper.ModifyWebConfig(path, "KEY1", "db1", "user1", "pwd1"));
            Assert.False(File.Exists(Path.Combine(path, "sample.web.config")));
            string text = File.ReadAllText(Path.Combine(path, "web.config"));
            Assert.Contains("<add key=\"enKey\" value=\"KEY1\"/>", text);
            Assert.Contains("Initial Catalog=db1;User ID=user1;password=pwd1\"/>", text);

            // In phase two there is no template, so an existing web.config whose catalog has a
            // different name is patched in place.
            File.WriteAllText(Path.Combine(path, "web.config"), "<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog=rdatacenter;User ID=sa;password=88888888\"/>");
            Assert.True(CommonHelper.ModifyWebConfig(path, "KEY2", "db2", "user2", "pwd2"));
            Assert.Contains("Initial Catalog=db2;User ID=user2;password=pwd2\"/>", File.ReadAllText(Path.Combine(path, "web.config")));

            // In phase three, an empty web.config has nothing to replace, so the call reports
            // false.
            File.WriteAllText(Path.Combine(path, "web.config"), string.Empty);
            Assert.False(CommonHelper.ModifyWebConfig(path, "KEY3", "db3", "user3", "pwd3"));
        }

        [Fact]
        public void ServerBindingsUseDomainAndPortOrFallBack()
        {
            ToolsData data = new ToolsData { DomainName = "example.com", Port = "8080" };
            // The default form is *:port:domain; passing 2 puts a space in place of the asterisk,
            // and an empty domain falls back to *:80:, ignoring the port.
            Assert.Equal("*:8080:example.com", data.GetServerBindings());
            Assert.Equal(" :8080:example.com", data.GetServerBindings(2));
            data.DomainName = string.Empty;
            Assert.Equal("*:80:", data.GetServerBindings());
        }

        [Fact]
        public void NetCheckNeedsAV46OrV47Sku()
        {
            const string skus = @"SOFTWARE\Microsoft\.NETFramework\v4.0.30319\SKUs";
            // Passing false stops DeleteSubKeyTree from throwing when the key is missing, so the
            // test starts with no SKUs; v4.5 alone fails, while either v4.6.1 or v4.7.2 passes.
            Registry.LocalMachine.DeleteSubKeyTree(skus, false);
            Assert.False(CheckDbNet.IsNet46Installed());
            Registry.LocalMachine.CreateSubKey(skus + @"\.NETFramework,Version=v4.5").Close();
            Assert.False(CheckDbNet.IsNet46Installed());
            Registry.LocalMachine.CreateSubKey(skus + @"\.NETFramework,Version=v4.6.1").Close();
            Assert.True(CheckDbNet.IsNet46Installed());
            Registry.LocalMachine.DeleteSubKeyTree(skus + @"\.NETFramework,Version=v4.6.1");
            Registry.LocalMachine.CreateSubKey(skus + @"\.NETFramework,Version=v4.7.2").Close();
            Assert.True(CheckDbNet.IsNet46Installed());
        }

        [Fact]
        public void IisAndRewriteChecksFollowTheirKeys()
        {
            const string iis = @"SYSTEM\CurrentControlSet\services\IISADMIN";
            const string rewrite = @"SOFTWARE\Microsoft\IIS Extensions\URL Rewrite";
            // Both keys are removed and then recreated empty; only their presence matters, and no
            // values are written.
            Registry.LocalMachine.DeleteSubKeyTree(iis, false);
            Registry.LocalMachine.DeleteSubKeyTree(rewrite, false);
            Assert.False(CheckDbNet.IsIISInstalled());
            Assert.False(CheckDbNet.IsRewriteInstalled());
            Registry.LocalMachine.CreateSubKey(iis).Close();
            Registry.LocalMachine.CreateSubKey(rewrite).Close();
            Assert.True(CheckDbNet.IsIISInstalled());
            Assert.True(CheckDbNet.IsRewriteInstalled());
        }

        [Fact]
        public void ProductNameIsReadFromCurrentVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
            {
                key.SetValue("ProductName", "Windows Server 2016 Standard");
            }
            Assert.Equal("Windows Server 2016 Standard", CommonHelper.GetProductName());
        }

        [Fact]
        public void MissingFolderHasNoAccounts()
        {
            // A missing folder gives an empty account list rather than an exception.
            Assert.Empty(NTFSHelper.GetDirectoryAccountSecurity(Path.Combine(NewFolder(), "missing")));
        }

        [Fact]
        public void CreateDatabaseWithoutServerGivesFalse()
        {
            // With no SQL Server reachable, creating the database returns false instead of
            // throwing.
            Assert.False(DbHelperSQL.CreateIDCSystemDB(NewFolder(), "testdb"));
        }
    }
}
