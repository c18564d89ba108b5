/*
 * Answers four yes/no prerequisite questions for an installer by probing the local machine. The
 * registry under HKEY_LOCAL_MACHINE is checked for .NET 4.6/4.7, IIS and the URL Rewrite module,
 * and the service list is checked for a default SQL Server instance. The methods are static, share
 * no state and can be called in any order, and each opens its own key or service list.
 */
using Microsoft.Win32;
using System;
using System.ServiceProcess;

namespace InstallTools
{
    internal class CheckDbNet
    {

        /// <summary>
        /// 检测是否安装了Net 4.6以上
        /// </summary>
        public static bool IsNet46Installed()
        {
            string registData = "SOFTWARE\\Microsoft\\.NETFramework\\v4.0.30319\\SKUs";  //注册表中的路径
            bool isNet46 = false;
            // The key is opened read-only, so no admin rights are needed; a missing key gives false.
            using (RegistryKey aimKey = Registry.LocalMachine.OpenSubKey(registData, false))
            {
                if (aimKey == null)
                {
                    return false;
                }
                string[] str = aimKey.GetSubKeyNames();
                for (int i = 0; i < str.Length; i++)
                {
                    // Each subkey name is searched for "v4.6" or "v4.7". A match counts only after
                    // the first character, since IndexOf returns 0 for a name that starts with the
                    // text and -1 for none. The loop does not stop at the first hit, so the result
                    // only tells whether any name matched.
                    if (str[i].IndexOf("v4.6") > 0 || str[i].IndexOf("v4.7") > 0)
                    {
                        isNet46 = true;
                    }
                }
                return isNet46;
            }
        }

        /// <summary>
        /// 检测是否安装了数据库(SqlExpress2008以上)
        /// </summary>
        public static bool IsServiceInstalled()
        {
            // Only this exact service name is compared, case-sensitively. A SQL Server registered
            // under any other service name, such as a named instance, gives false.
            string serviceName = "MSSQLSERVER";
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 检测是否安装了IIS
        /// </summary>
        public static bool IsIISInstalled()
        {
            string iisservice = @"SYSTEM\CurrentControlSet\services\IISADMIN";
            try
            {
                using (RegistryKey isKey = Registry.LocalMachine.OpenSubKey(iisservice, false))
                {
                    // Only whether the IISADMIN service key exists is tested; its values are not
                    // read, and any error while opening it counts as not installed.
                    return isKey != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 检测是否安装了URL重写
        /// </summary>
        public static bool IsRewriteInstalled()
        {
            string rewritePath = @"SOFTWARE\Microsoft\IIS Extensions\URL Rewrite";
            try
            {
                // This is the same existence test as for IIS, here applied to the URL Rewrite
                // extension key.
                using (RegistryKey rewriteKey = Registry.LocalMachine.OpenSubKey(rewritePath, false))
                {
                    return rewriteKey != null;
                }
            }
            catch
            {
                return false;
            }
        }


    }
}
