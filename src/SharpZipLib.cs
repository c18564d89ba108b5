using ICSharpCode.SharpZipLib.Zip;

namespace InstallTools
{
    /// <summary>
    /// Thin wrapper over SharpZipLib's FastZip.
    /// </summary>
    public class SharpZipLib
    {
        /// <param name="FileToZip">被压缩的文件名称</param>
        /// <param name="ZipedFile">压缩后的文件名称</param>
        /// <returns></returns>
        public static bool UNZipFile(string FileToZip, string ZipedFile)
        {
            try
            {
                FastZip objZip = new FastZip();
                objZip.CreateEmptyDirectories = true;
                // An empty filter extracts every entry.
                objZip.ExtractZip(FileToZip, ZipedFile, string.Empty);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
