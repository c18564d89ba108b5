using Microsoft.Web.Administration;
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace InstallTools
{
    public class IISHelper
    {
        /// <summary>
        /// Only CreateAppPool reads this flag; it defaults to false, which selects v4.0.
        /// </summary>
        public static bool UseClr2 { get; set; }

        /// <summary>
        /// 获取IIS版本
        /// </summary>
        public static string GetIIsVersion()
        {
            try
            {
                DirectoryEntry entry = new DirectoryEntry("IIS://localhost/W3SVC/INFO");
                return entry.Properties["MajorIISVersionNumber"].Value.ToString();
            }
            catch
            {
                // An empty result makes the Convert.ToInt32 calls in the create methods throw, and
                // their catch blocks turn that into a failure return.
                return string.Empty;
            }
        }

        /// <summary>
        /// 创建IIS站点
        /// </summary>
        public static int CreateWebSite(string webSiteName, string physicalPath, string ServerBindings, string AppPoolName, string user, string pwd)
        {
            try
            {
                DirectoryEntry rootEntry = new DirectoryEntry("IIS://localhost/W3SVC");
                // The new site ID is one more than the highest numeric ID among existing sites, or
                // 1 if there are none; for example, sites 1 and 3 give 4. A site whose name is not
                // a number makes Convert.ToInt32 throw.
                int iWebSiteID = 1;
                foreach (DirectoryEntry x in rootEntry.Children)
                {
                    if (x.SchemaClassName == "IIsWebServer")
                    {
                        int iwid = Convert.ToInt32(x.Name);
                        if (iwid >= iWebSiteID)
                        {
                            iWebSiteID = iwid + 1;
                        }
                    }
                }

                DirectoryEntry ChildEntry = (DirectoryEntry)rootEntry.Invoke("Create", "IIsWebServer", iWebSiteID);
                ChildEntry.Invoke("Put", "ServerComment", webSiteName);
                ChildEntry.Invoke("Put", "KeyType", "IIsWebServer");
                ChildEntry.Invoke("Put", "ServerState", 2);
                ChildEntry.Invoke("Put", "FrontPageWeb", 1);
                ChildEntry.Invoke("Put", "DefaultDoc", "Index.aspx");
                ChildEntry.Invoke("Put", "ServerAutoStart", 1);
                ChildEntry.Invoke("Put", "ServerSize", 1);
                ChildEntry.Invoke("SetInfo", null);
                // The binding is added after SetInfo, so it is saved only by the CommitChanges
                // call at the end.
                ChildEntry.Properties["ServerBindings"].Add(ServerBindings);

                DirectoryEntry vDirEntry = ChildEntry.Children.Add("Root", "IISWebVirtualDir");
                vDirEntry.Properties["AppIsolated"][0] = 2;
                vDirEntry.Properties["Path"][0] = physicalPath;
                vDirEntry.Properties["AccessFlags"][0] = 513;
                vDirEntry.Properties["AppRoot"][0] = "LM/W3SVC/" + iWebSiteID + "/Root";
                vDirEntry.Properties["DefaultDoc"][0] = "index.aspx";
                vDirEntry.Properties["AnonymousUserName"][0] = user;
                vDirEntry.Properties["AnonymousUserPass"][0] = pwd;
                vDirEntry.Properties["EnableDefaultDoc"][0] = true;
                vDirEntry.Invoke("AppCreate", true);
                // On any version other than IIS 6, the root application is bound to the named
                // pool; on IIS 6 no pool is assigned here.
                if (Convert.ToInt32(GetIIsVersion()) != 6)
                {
                    vDirEntry.Properties["AppPoolId"][0] = AppPoolName;
                    vDirEntry.Properties["AppFriendlyName"][0] = AppPoolName;
                }
                vDirEntry.CommitChanges();
                ChildEntry.CommitChanges();

                return iWebSiteID;
            }
            catch (Exception ex)
            {
                MessageBox.Show("创建IIS站点时发生异常信息:" + ex.Message);
                return -1;
            }
        }


        /// <summary>
        /// 为虚拟目录创建一个应用程序池
        /// </summary>
        public static string CreateAppPool(string appPoolName, string Username, string Password)
        {
            try
            {
                // The pool is created and committed through the metabase with the given account as
                // its identity before ServerManager looks it up by name.
                using (DirectoryEntry AppPoolsEntry = new DirectoryEntry("IIS://localhost/W3SVC/AppPools"))
                {
                    using (DirectoryEntry childEntry = AppPoolsEntry.Children.Add(appPoolName, "IIsApplicationPool"))
                    {
                        childEntry.Invoke("Put", "WAMUserName", Username);
                        childEntry.Invoke("Put", "WAMUserPass", Password);
                        childEntry.Invoke("Put", "AppPoolIdentityType", "3");
                        childEntry.Invoke("SetInfo", null);
                        childEntry.CommitChanges();
                        AppPoolsEntry.CommitChanges();
                        if (UseClr2)
                        {
                            if (Convert.ToInt32(GetIIsVersion()) > 6)
                            {
                                ServerManager manager = new ServerManager();
                                // The runtime and Integrated pipeline are written only when the
                                // runtime version differs. A pool that already has the target
                                // runtime is left untouched, pipeline mode included.
                                if (manager.ApplicationPools[appPoolName].ManagedRuntimeVersion != "v2.0")
                                {
                                    manager.ApplicationPools[appPoolName].ManagedRuntimeVersion = "v2.0";
                                    manager.ApplicationPools[appPoolName].ManagedPipelineMode = ManagedPipelineMode.Integrated;
                                    manager.CommitChanges();
                                }
                            }
                        }
                        else
                        {
                            if (Convert.ToInt32(GetIIsVersion()) > 6)
                            {
                                ServerManager manager = new ServerManager();
                                if (manager.ApplicationPools[appPoolName].ManagedRuntimeVersion != "v4.0")
                                {
                                    manager.ApplicationPools[appPoolName].ManagedRuntimeVersion = "v4.0";
                                    manager.ApplicationPools[appPoolName].ManagedPipelineMode = ManagedPipelineMode.Integrated;
                                    manager.CommitChanges();
                                }
                            }
                        }
                        // Returns the new pool entry's name; the catch block returns an empty
                        // string instead.
                        return childEntry.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("创建应用程序池时发生异常信息:" + ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// 判断应用程序池是否存在
        /// </summary>
        private static bool IsAppPoolName(string AppPoolName)
        {
            // Scans every pool using a case-sensitive exact comparison and keeps going after the
            // first match.
            bool Flag = false;
            DirectoryEntry AppPoolsEntry = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
            foreach (DirectoryEntry Entry in AppPoolsEntry.Children)
            {
                if (Entry.Name.Equals(AppPoolName))
                {
                    Flag = true;
                }
            }
            return Flag;
        }
    }
}
