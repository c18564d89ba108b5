// Stand-in for IIS's Microsoft.Web.Administration (not served by NuGet): only the members that
// IISHelper calls. Each application pool is the registry key
// HKLM\SOFTWARE\Microsoft\InetStp\Metabase\W3SVC\AppPools\NAME, the same one that the
// DirectoryEntry stand-in writes.
using Microsoft.Win32;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    /// <summary>
    /// Opens the pools of the metabase; CommitChanges saves what was set on them.
    /// </summary>
    public class ServerManager
    {
        public ApplicationPoolCollection ApplicationPools { get; } = new ApplicationPoolCollection();

        public void CommitChanges()
        {
            foreach (RegistryKey key in ApplicationPools.Opened)
            {
                key.Flush();
            }
        }
    }

    public class ApplicationPoolCollection
    {
        internal readonly List<RegistryKey> Opened = new List<RegistryKey>();

        /// <summary>
        /// Null when no pool of that name exists.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Metabase\W3SVC\AppPools\" + name, true);
                if (key == null)
                {
                    return null;
                }
                Opened.Add(key);
                return new ApplicationPool(key);
            }
        }
    }

    public class ApplicationPool
    {
        private readonly RegistryKey key;

        internal ApplicationPool(RegistryKey key)
        {
            this.key = key;
        }

        public string ManagedRuntimeVersion
        {
            get { return (string)key.GetValue("ManagedRuntimeVersion", string.Empty); }
            set { key.SetValue("ManagedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            set { key.SetValue("ManagedPipelineMode", (int)value); }
        }
    }
}
