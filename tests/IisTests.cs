/*
 * Tests the IIS version lookup, pool creation and site creation against a metabase tree kept under
 * HKLM. xUnit makes a new instance for each test, so the constructor wipes and rebuilds the W3SVC
 * key before every test. The tests then read the written values straight back from the registry.
 */
using Microsoft.Win32;
using Xunit;

namespace InstallTools.Tests
{
    /// <summary>
    /// The IIS jobs, through the metabase kept in the registry.
    /// </summary>
    public class IisTests
    {
        private const string W3svc = @"SOFTWARE\Microsoft\InetStp\Metabase\W3SVC";

        /// <summary>
        /// The nameAndValue array alternates value names and values, and the key is created if it
        /// is missing.
        /// </summary>
        private static void SetKey(string path, params object[] nameAndValue)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(W3svc + path))
            {
                for (int i = 0; i < nameAndValue.Length; i += 2)
                {
                    key.SetValue((string)nameAndValue[i], nameAndValue[i + 1]);
                }
            }
        }

        private static object Read(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(W3svc + path))
            {
                return key.GetValue(name);
            }
        }

        public IisTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(W3svc, false);
            SetKey(string.Empty, "KeyType", "IIsWebService");
            // The INFO key holds the major version that GetIIsVersion reads, and the AppPools key
            // must exist before pools can be added under it.
            SetKey(@"\INFO", "KeyType", "IIsWebInfo", "MajorIISVersionNumber", 8);
            SetKey(@"\AppPools", "KeyType", "IIsApplicationPools");
        }

        [Fact]
        public void VersionIsTheStoredMajorVersion()
        {
            Assert.Equal("8", IISHelper.GetIIsVersion());
        }

        [Fact]
        public void AppPoolRunsAsTheUserWithClr4OrClr2()
        {
            Assert.Equal("IDCSystem", IISHelper.CreateAppPool("IDCSystem", "iisuser", "secret"));
            Assert.Equal("iisuser", Read(@"\AppPools\IDCSystem", "WAMUserName"));
            Assert.Equal("secret", Read(@"\AppPools\IDCSystem", "WAMUserPass"));
            // The identity type and the credentials are stored as strings, and 3 is the identity
            // type written for a pool that runs as the given user.
            Assert.Equal("3", Read(@"\AppPools\IDCSystem", "AppPoolIdentityType"));
            Assert.Equal("v4.0", Read(@"\AppPools\IDCSystem", "ManagedRuntimeVersion"));
            IISHelper.UseClr2 = true;
            try
            {
                Assert.Equal("RDataCenter", IISHelper.CreateAppPool("RDataCenter", "iisuser", "secret"));
            }
            finally
            {
                // UseClr2 is static, so it is reset in the finally block to keep later tests on
                // v4.0.
                IISHelper.UseClr2 = false;
            }
            Assert.Equal("v2.0", Read(@"\AppPools\RDataCenter", "ManagedRuntimeVersion"));
        }

        [Fact]
        public void WebSiteTakesTheIdAfterTheHighest()
        {
            // Sites 1 and 3 exist, so the new site takes 4, one above the highest, rather than
            // filling the gap at 2.
            SetKey(@"\1", "KeyType", "IIsWebServer");
            SetKey(@"\3", "KeyType", "IIsWebServer");
            ToolsData data = new ToolsData { DomainName = "example.com", Port = "8080" };
            Assert.Equal(4, IISHelper.CreateWebSite("IDCSystem", "/srv/web", data.GetServerBindings(), "IDCSystem", "iisuser", "secret"));
            Assert.Equal("IDCSystem", Read(@"\4", "ServerComment"));
            // The bindings are stored as a one-item string array, and the home path and the pool
            // go on the Root child key.
            Assert.Equal(new[] { "*:8080:example.com" }, Read(@"\4", "ServerBindings"));
            Assert.Equal("/srv/web", Read(@"\4\Root", "Path"));
            Assert.Equal("IDCSystem", Read(@"\4\Root", "AppPoolId"));
        }
    }
}
