/*
 * Installs and restarts a service found by the display name UrlCron. InstallUrlCron takes
 * UrlCron.zip in the target folder, extracts it in place, writes cron.ini through Writecron, then
 * runs install.bat and on.bat from that folder and starts the service if it is stopped. The folder
 * is kept in the static cpath so RunON can run on.bat again later, which makes InstallUrlCron a
 * prerequisite for RunON within the same process. Service lookups compare display names exactly
 * and case-sensitively.
 */
using System; 
using System.ServiceProcess;
using System.Text;
using System.Diagnostics;
using System.IO;
namespace InstallTools
{
    public class UrlCronHelper
    {
        private static String cpath = string.Empty;
        public static void InstallUrlCron(string path, string domain, string sys)
        {
            domain = domain.Replace("http://", "");
            //解压CRON
            DownloadHelper.WriteFileBlock(path, "UrlCron");

            // UNZipFile returns false instead of throwing; setup stops there and reports it.
            if (!SharpZipLib.UNZipFile(string.Format("{0}\\UrlCron.zip", path), path))
            {
                throw new IOException("解压UrlCron.zip失败");
            }

            // The archive is removed once extracted; the unpacked files stay in path.
            File.Delete(string.Format("{0}\\UrlCron.zip", path));
            //生成cron.ini
            Writecron(path,domain,sys);

            cpath = path;

            Process proc = null;

            // 安装服务
            try
            {
                proc = new Process();
                proc.StartInfo.FileName = path + "\\install.bat";//必须加绝对路径，否则出错
                proc.StartInfo.WorkingDirectory = cpath;
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.UseShellExecute = true;//显示
                proc.Start();
                // Waiting here ensures install.bat has finished before on.bat starts.
                proc.WaitForExit();//等待执行结束
                proc.Dispose();
            }
            catch (Exception ex)
            {
                // Failures of either batch file are only written to the console, and installation
                // carries on.
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace);
            }

            //开启服务
            try
            {
                proc = new Process();
                proc.StartInfo.FileName = path + "\\on.bat";//必须加绝对路径，否则出错     
                proc.StartInfo.WorkingDirectory = path;//CRON的所在位置  
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;//不显示DOS窗口
                proc.Start();
                proc.WaitForExit();//等待执行结束
                proc.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace);
            }

            ServiceController[] scs = ServiceController.GetServices();
            ServiceController sc = null;
            foreach (ServiceController s in scs)
            {
                if (s.DisplayName == "UrlCron")
                {
                    sc = s;
                    break;
                }
            }
            // The service is only started when fully stopped, and Start returns without waiting
            // for Running.
            if (sc != null && sc.Status == ServiceControllerStatus.Stopped)
            {
                sc.Start(); 
            }
        }

        /// <summary>
        /// Fits an event handler signature; sender and e are only passed on to UpdateService.
        /// </summary>
        public static void RunON(object sender, EventArgs e)
        { 
            Process proc = null;
            //开启服务
            try
            {
                proc = new Process();
                // cpath is only set by InstallUrlCron, so this expects an install earlier in the
                // same process.
                proc.StartInfo.FileName = cpath + "\\on.bat";
                proc.StartInfo.WorkingDirectory = cpath;
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();//等待执行结束
                proc.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace);
            }

            UpdateService(sender, e);
        }

        public static void UpdateService(object sender,EventArgs e)
        {
            ServiceController[] scs = ServiceController.GetServices();
            ServiceController sc = null;
            foreach (ServiceController s in scs)
            {
                if (s.DisplayName == "UrlCron")
                {
                    sc = s;
                    break;
                }
            }
            if (sc != null && sc.Status == ServiceControllerStatus.Stopped)
            {
                sc.Start();
            } 
        }

        public static bool IsUrlCronInstalled()
        {
            ServiceController[] scs = ServiceController.GetServices();
            ServiceController sc = null;
            foreach (ServiceController s in scs)
            {
                if (s.DisplayName == "UrlCron" )
                {
                    sc = s;
                    break;
                }
            }
            // True when any service carries that display name, whatever its state.
            return sc != null;
        }

        public static void Writecron(string path, string domain, string s)
        {
            StringBuilder sb = new StringBuilder(256);
            // The exact string "IDCSystem" selects three entries; any other value, including null,
            // selects four. Each line is a number, a space and a URL on the given domain naming a
            // task in the c query value.
            if (s == "IDCSystem")
            {
                sb.AppendFormat("5 http://{0}/process.aspx?c=sendmessages", domain);
                sb.AppendLine();
                sb.AppendFormat("10 http://{0}/process.aspx?c=checkservicestatus", domain);
                sb.AppendLine();
                sb.AppendFormat("10 http://{0}/process.aspx?c=runservicetask", domain);
            }
            else
            {
                sb.AppendFormat("5 http://{0}/process.aspx?c=runtask", domain);
                sb.AppendLine();
                sb.AppendFormat("10 http://{0}/process.aspx?c=checktask", domain);
                sb.AppendLine();
                sb.AppendFormat("5 http://{0}/process.aspx?c=sendmessages", domain);
                sb.AppendLine();
                sb.AppendFormat("300 http://{0}/process.aspx?c=backgroudtask", domain);
            }
            // With no service yet, any old cron.ini is deleted and written fresh, since Append on
            // a missing file creates it; once the service exists, the entries are appended, so
            // each call adds another copy of the lines.
            if (!IsUrlCronInstalled())
            {  
                File.Delete(string.Format("{0}\\cron.ini", path));
                using (FileStream fs = new FileStream(string.Format("{0}\\cron.ini", path), FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        // WriteLine adds a line break after the last entry too.
                        sw.WriteLine(sb.ToString());
                    }
                }
            }
            else
            {
                using (FileStream fs = new FileStream(string.Format("{0}\\cron.ini", path), FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.WriteLine(sb.ToString());
                    }
                }
            }
        }
    }
}
