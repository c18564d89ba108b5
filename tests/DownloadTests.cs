/*
 * Tests the download, unpack and configure path against a local HTTP listener that plays the
 * package host. PackageServer builds a zip in memory from name and content pairs and answers one
 * request on port 8000. The tests then unpack the result and patch web.config, or they feed a
 * non-zip file to the unzipper.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace InstallTools.Tests
{
    /// <summary>
    /// Serves one zip, built from name and content pairs, at http://localhost:8000/NAME.zip, as Config.xml names it.
    /// </summary>
    internal sealed class PackageServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public PackageServer(string name, params string[] files)
        {
            // The zip is held in memory; setting IsStreamOwner to false lets disposing the zip
            // writer finish the archive without closing this stream, so ToArray still works later.
            MemoryStream zip = new MemoryStream();
            using (ZipOutputStream stream = new ZipOutputStream(zip) { IsStreamOwner = false })
            {
                // The files array runs name, content, name, content, and so on, so the step of 2
                // pairs each entry name with the item after it.
                for (int i = 0; i < files.Length; i += 2)
                {
                    stream.PutNextEntry(new ZipEntry(files[i]));
                    byte[] content = Encoding.UTF8.GetBytes(files[i + 1]);
                    stream.Write(content, 0, content.Length);
                }
            }
            // Under Mono the test domain's BaseDirectory has no trailing slash, so the Config.xml that
            // DownloadHelper reads is laid at that path as well.
            string config = AppDomain.CurrentDomain.BaseDirectory + "Config.xml";
            // File.Copy throws if the target already exists, so the copy is made only once per
            // run.
            if (!File.Exists(config))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.xml"), config);
            }
            listener.Prefixes.Add("http://localhost:8000/");
            listener.Start();
            // A single GetContext call means only one request is answered: the zip for /NAME.zip,
            // and 404 for any other path.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.Url.AbsolutePath == "/" + name + ".zip")
                {
                    context.Response.OutputStream.Write(zip.ToArray(), 0, (int)zip.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class DownloadTests
    {
        [Fact]
        public void DownloadUnpackAndWebConfigMakeTheSite()
        {
            string web = HelperTests.NewFolder();
            using (new PackageServer("RDataCenter", "sample.web.config", "<add key=\"enKey\" value=\"加密Key\"/>\n<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog=rdatacenter;User ID=sa;password=88888888\"/>", "bin/site.dll", "dll"))
            {
                // Disposing the server right after the download stops the listener before another
                // test binds port 8000 again.
                DownloadHelper.WriteFileBlock(web, "RDataCenter");
            }
            // The archive lands in the web folder as RDataCenter.zip; unpacking restores
            // bin/site.dll and sample.web.config, and the next call turns the template into
            // web.config.
            Assert.True(SharpZipLib.UNZipFile(web + "\\RDataCenter.zip", web));
            Assert.True(CommonHelper.ModifyWebConfig(web, "KEY", "rdb", "ruser", "rpwd"));
            Assert.True(File.Exists(Path.Combine(web, "bin", "site.dll")));
            string text = File.ReadAllText(Path.Combine(web, "web.config"));
            Assert.Contains("<add key=\"enKey\" value=\"KEY\"/>", text);
            Assert.Contains("Initial Catalog=rdb;User ID=ruser;password=rpwd\"/>", text);
        }

        [Fact]
        public void UnzipOfAFileThatIsNotAZipGivesFalse()
        {
            string folder = HelperTests.NewFolder();
            File.WriteAllText(Path.Combine(folder, "bad.zip"), "not a zip");
            // A corrupt archive must give false rather than throw an exception.
            Assert.False(SharpZipLib.UNZipFile(Path.Combine(folder, "bad.zip"), folder));
        }
    }
}
