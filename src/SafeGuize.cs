/*
 * Hardens a Windows server through the service controller and the registry: the firewall service
 * is started and set to start automatically, inbound rules for remote desktop and IIS HTTP are
 * written straight into the firewall's registry rule store, and the file sharing and NetBIOS
 * helper services are stopped and disabled. SafeStart runs the three steps in that order, and an
 * exception in one skips the rest. Writing under HKLM and controlling services needs administrator
 * rights.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;

namespace InstallTools
{
    class SafeGuize
    {
        /// <summary>
        /// Both must be set before SetFirewall. Each is written verbatim into the LPort field of a
        /// firewall rule.
        /// </summary>
        public static string Ports { get; set; }
        public static string Iisport { get; set; }

        public static void SetFirewall()
        {
            using (ServiceController serviceController = new ServiceController("MpsSvc"))
            {
                // Only a fully stopped service is started; a pending state is left alone, and
                // WaitForStatus without a timeout blocks until Running is reached.
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    serviceController.Close();
                }
            }
            string registryPath = @"SYSTEM\CurrentControlSet\services\MpsSvc";
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                // 2 is the automatic start type, so the firewall comes back after a reboot.
                // OpenSubKey returns null for a missing key, which would make this line throw.
                registryKey.SetValue("Start", 2);
            }
            string rulesPath = @"SYSTEM\CurrentControlSet\services\SharedAccess\Parameters\FirewallPolicy\FirewallRules";
            using (RegistryKey rulesKey = Registry.LocalMachine.OpenSubKey(rulesPath, true))
            {
                // Each value is a pipe-separated rule definition stored under the rule's name, so
                // an existing value with that name is overwritten; all three are written with
                // Active=FALSE. A null Ports or Iisport leaves LPort empty.
                rulesKey.SetValue("RemoteDesktop-In-TCP", "v2.10|Action=Allow|Active=FALSE|Dir=In|Protocol=6|LPort=" + Ports + "|App=System|Name=@FirewallAPI.dll,-28753|Desc=@FirewallAPI.dll,-28756|EmbedCtxt=@FirewallAPI.dll,-28752|");
                rulesKey.SetValue("RemoteDesktop-UserMode-In-TCP", "v2.10|Action=Allow|Active=FALSE|Dir=In|Protocol=6|LPort=" + Ports + "|App=%SystemRoot%\\system32\\svchost.exe|Svc=termservice|Name=@FirewallAPI.dll,-28853|Desc=@FirewallAPI.dll,-28856|EmbedCtxt=@FirewallAPI.dll,-28852|");
                rulesKey.SetValue("IIS-WebServerRole-HTTP-In-TCP", "v2.10|Action=Allow|Active=FALSE|Dir=In|Protocol=6|LPort=" + Iisport +@"|App=System|Name=@%windir%\system32\inetsrv\iisres.dll,-30500|Desc=@%windir%\system32\inetsrv\iisres.dll,-30510|EmbedCtxt=@%windir%\system32\inetsrv\iisres.dll,-30501|");
            }
        }

        public static void StopFileSharing()
        {
            using (ServiceController serviceController = new ServiceController("LanmanServer"))
            {
                // Only a running service is stopped, but the registry change below applies either
                // way.
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                    serviceController.Close();
                }
            }
            string registryPath = @"SYSTEM\CurrentControlSet\services\LanmanServer";
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                // 4 disables the service, so it stays off across reboots.
                registryKey.SetValue("Start", 4);
            }
        }

        /// <summary>
        /// Same pattern as StopFileSharing, applied to the lmhosts service.
        /// </summary>
        public static void StopNetBios()
        {
            using (ServiceController serviceController = new ServiceController("lmhosts"))
            {
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                    serviceController.Close();
                }
            }
            string registryPath = @"SYSTEM\CurrentControlSet\services\lmhosts";
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                registryKey.SetValue("Start", 4);
            }
        }
 
        public static void SafeStart()
        {
            SetFirewall();
            StopFileSharing();
            StopNetBios();
        }
    }
}
