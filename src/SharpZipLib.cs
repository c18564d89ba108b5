/*
 * Extracts a zip archive into a directory with SharpZipLib's FastZip, turning any failure into
 * false instead of an exception.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace InstallTools
{
    public class SharpZipLib
    {
        /// <param name="zipFile">要解压的zip文件</param>
        /// <param name="targetDirectory">解压到的目录</param>
        /// <returns></returns>
        public static bool UNZipFile(string zipFile, string targetDirectory)
        {
            try
            {
                FastZip objZip = new FastZip();
                objZip.CreateEmptyDirectories = true;
                objZip.ExtractZip(zipFile, targetDirectory, string.Empty);
                return true;
            }
            catch
            {
                // The exception is discarded, so callers learn only that extraction failed, not
                // why.
                return false;
            }
        }
    }
}
