// Stand-in for the Windows service manager (System.ServiceProcess), whose ServiceController Mono does
// not implement: only the members that the installer calls. The installed services are the string
// values of HKLM\SYSTEM\CurrentControlSet\Control\ServiceStates, each named by its service and
// holding its status ("Running", "Stopped").
using Microsoft.Win32;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private const string StatesKey = @"SYSTEM\CurrentControlSet\Control\ServiceStates";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public string DisplayName
        {
            get { return ServiceName; }
        }

        /// <summary>
        /// Throws InvalidOperationException for a service that is not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StatesKey))
                {
                    string status = key == null ? null : key.GetValue(ServiceName) as string;
                    if (status == null)
                    {
                        throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                    }
                    return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), status);
                }
            }
        }

        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            if (Status != status)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StatesKey, true))
                {
                    key.SetValue(ServiceName, status.ToString());
                }
            }
        }

        /// <summary>
        /// Waits, with no timeout, until the service has the given status.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        public static ServiceController[] GetServices()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StatesKey))
            {
                string[] names = key == null ? new string[0] : key.GetValueNames();
                return Array.ConvertAll(names, name => new ServiceController(name));
            }
        }
    }
}
