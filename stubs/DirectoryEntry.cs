// Stand-in for the IIS metabase as ADSI reaches it through System.DirectoryServices, which under Mono
// speaks only LDAP: only the members that IISHelper calls. IIS://localhost/A/B is the registry key
// HKLM\SOFTWARE\Microsoft\InetStp\Metabase\A\B; a property is a value of that key (a list is a string
// array), and its value "KeyType" is the schema class.
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private const string Host = "IIS://localhost/";
        private readonly string path;
        private readonly RegistryKey key;

        /// <summary>
        /// Throws COMException, as ADSI does, when the path's key is absent.
        /// </summary>
        public DirectoryEntry(string path)
        {
            this.path = path;
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Metabase\" + path.Substring(Host.Length).Replace('/', '\\'), true);
            if (key == null)
            {
                throw new COMException("The system cannot find the path specified.", unchecked((int)0x80070003));
            }
        }

        public string Name
        {
            get { return path.Substring(path.LastIndexOf('/') + 1); }
        }

        public string SchemaClassName
        {
            get { return key.GetValue("KeyType") as string; }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(key); }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(path, key); }
        }

        /// <summary>
        /// Create adds a child; Put stores a property at once, so SetInfo and AppCreate have nothing left to do.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            if (methodName == "Create")
            {
                return Children.Add(Convert.ToString(args[1]), (string)args[0]);
            }
            if (methodName == "Put")
            {
                key.SetValue((string)args[0], args[1]);
            }
            return null;
        }

        public void CommitChanges()
        {
            key.Flush();
        }

        public void Dispose()
        {
            key.Close();
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly string path;
        private readonly RegistryKey key;

        internal DirectoryEntries(string path, RegistryKey key)
        {
            this.path = path;
            this.key = key;
        }

        /// <summary>
        /// Throws COMException when a child of that name exists.
        /// </summary>
        public DirectoryEntry Add(string name, string schemaClassName)
        {
            if (key.OpenSubKey(name) != null)
            {
                throw new COMException("Cannot create a file when that file already exists.", unchecked((int)0x800700B7));
            }
            using (RegistryKey child = key.CreateSubKey(name))
            {
                child.SetValue("KeyType", schemaClassName);
            }
            return new DirectoryEntry(path + "/" + name);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (string name in key.GetSubKeyNames())
            {
                yield return new DirectoryEntry(path + "/" + name);
            }
        }
    }

    public class PropertyCollection
    {
        private readonly RegistryKey key;

        internal PropertyCollection(RegistryKey key)
        {
            this.key = key;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(key, propertyName); }
        }
    }

    /// <summary>
    /// One property: a single value, or a string array once it holds a list.
    /// </summary>
    public class PropertyValueCollection
    {
        private readonly RegistryKey key;
        private readonly string name;

        internal PropertyValueCollection(RegistryKey key, string name)
        {
            this.key = key;
            this.name = name;
        }

        public object Value
        {
            get { return key.GetValue(name); }
        }

        /// <summary>
        /// Setting item 0 of an empty or single-valued property stores the value itself.
        /// </summary>
        public object this[int index]
        {
            set
            {
                string[] list = Value as string[];
                if (list == null)
                {
                    key.SetValue(name, value);
                }
                else
                {
                    list[index] = Convert.ToString(value);
                    key.SetValue(name, list);
                }
            }
        }

        public int Add(object value)
        {
            List<string> list = new List<string>();
            if (Value is string[])
            {
                list.AddRange((string[])Value);
            }
            else if (Value != null)
            {
                list.Add(Convert.ToString(Value));
            }
            list.Add(Convert.ToString(value));
            key.SetValue(name, list.ToArray());
            return list.Count - 1;
        }
    }
}
