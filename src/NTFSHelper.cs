/*
 * Reads and rewrites the access control lists of NTFS directories through DirectorySecurity. The
 * listing methods return one account name per access rule, explicit and inherited, translated to
 * NTAccount form. RemoveDirectoryAccountSecurityAll chains the others: it cuts the folder off from
 * inherited rules, lists what is left and strips each account's allow and deny rules. The
 * AddDirectorySecurity overloads grant an allow rule that flows down to subfolders and files.
 * Every change is made on a loaded security object and only takes effect when SetAccessControl
 * writes it back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallTools
{
    public sealed class NTFSHelper
    {
        /// <summary>
        /// 列出某个文件夹的安全组
        /// </summary>
        /// <param name="DirName"></param>
        /// <returns></returns>
        public static List<string> GetDirectoryAccountSecurity(string DirName)
        {
            // One entry is added per rule, so an account holding several rules, such as an
            // explicit one plus an inherited one, appears more than once. A missing directory
            // yields an empty list rather than an exception.
            var accounts = new List<string>();
            var objInfo = new DirectoryInfo(DirName);

            if (objInfo.Exists)
            {
                DirectorySecurity objSecurity = Directory.GetAccessControl(DirName, AccessControlSections.All);
                foreach (FileSystemAccessRule rule in objSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // This is an exact, case-sensitive string comparison, so only that spelling of
                    // the name is filtered out.
                    if (rule.IdentityReference.Value != "BUILTIN\\Administrators")
                        accounts.Add(rule.IdentityReference.Value);
                }
            }
            return accounts;
        }
        /// <summary>
        /// 列出某个文件夹的安全组
        /// </summary>
        /// <param name="DirName"></param>
        /// <returns></returns>
        public static List<string> GetDirectoryAccountSecurityAll(string DirName)
        {
            var accounts = new List<string>();
            var objInfo = new DirectoryInfo(DirName);

            if (objInfo.Exists)
            {
                DirectorySecurity objSecurity = Directory.GetAccessControl(DirName, AccessControlSections.All);
                // Nothing is filtered here, so administrators are included and
                // RemoveDirectoryAccountSecurityAll strips them too.
                foreach (FileSystemAccessRule rule in objSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    accounts.Add(rule.IdentityReference.Value);
                }
            }
            return accounts;
        }

        /// <summary>
        /// 移除某个文件夹的安全组
        /// </summary>
        /// <param name="DirName">文件夹目录</param>
        /// <param name="Account">需要移除的账户名</param>
        public static void RemoveDirectoryAccountSecurity(string DirName, string Account)
        {
            var folderInfo = new DirectoryInfo(DirName);
            if (folderInfo.Exists)
            {
                var userAccount = new NTAccount(Environment.MachineName, Account);
                DirectorySecurity aclConfig = folderInfo.GetAccessControl(); 

                FileSystemAccessRule allowRule = new FileSystemAccessRule(Account,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow);
                FileSystemAccessRule denyRule = new FileSystemAccessRule(Account,
                    FileSystemRights.FullControl,
                    AccessControlType.Deny);

                InheritanceFlags inheritFlag = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                PropagationFlags propagationFlag = PropagationFlags.NoPropagateInherit | PropagationFlags.InheritOnly;
                aclConfig.AccessRuleFactory(userAccount, 983551, false, inheritFlag, propagationFlag, AccessControlType.Allow);

                // RemoveAccessRuleAll drops every explicit rule of the given type for the account
                // whatever its rights, so the FullControl mask on the two rules only identifies
                // the account. Inherited rules are not touched, which is why
                // RemoveDirectoryAccountSecurityAll blocks inheritance first.
                aclConfig.RemoveAccessRuleAll(allowRule);
                aclConfig.RemoveAccessRuleAll(denyRule);
                // Nothing changes on disk until the edited ACL is written back here.
                folderInfo.SetAccessControl(aclConfig);
            }
        }

        /// <summary>
        /// 移除某个文件夹的安全组
        /// </summary>
        /// <param name="DirName">文件夹目录</param>
        public static void RemoveDirectoryAccountSecurityAll(string DirName)
        {
            // Must run before the listing: with inherited rules discarded, the list that follows
            // holds only explicit rules, which RemoveDirectoryAccountSecurity can remove.
            RemoveDirectoryAccountSecurityProtection(DirName);
            var usernames = GetDirectoryAccountSecurityAll(DirName);
            foreach (var username in usernames)
            {
                // An account listed twice is processed twice; the second call finds no rules left.
                RemoveDirectoryAccountSecurity(DirName, username);
            }
        }

        /// <summary>
        /// 移除某个文件夹权限
        /// </summary>
        /// <param name="DirName"></param>
        public static void RemoveDirectoryAccountSecurityProtection(string DirName)
        {
            DirectoryInfo folderInfo = new DirectoryInfo(DirName);
            if (folderInfo.Exists)
            {
                DirectorySecurity aclConfig = folderInfo.GetAccessControl();
                // true blocks inheritance from parent folders and false discards the inherited
                // rules instead of copying them in as explicit ones; the next call does the same
                // for audit rules.
                aclConfig.SetAccessRuleProtection(true, false);
                aclConfig.SetAuditRuleProtection(true, false);
                folderInfo.SetAccessControl(aclConfig);
            }
        }

        /// <summary>
        /// 添加某个文件夹的安全组
        /// </summary>
        /// <param name="FileName">文件夹目录</param>
        /// <param name="Account">需要添加的账户名</param>
        /// <param name="UserRights">授予的权限</param>
        public static void AddDirectorySecurity(string FileName, string Account, string UserRights)
        {
            FileSystemRights rights = new FileSystemRights();
            // Each letter is checked on its own and case-sensitively, so "RW" gives Read | Write,
            // and a string with none of R, C, F, W leaves rights at zero. A null UserRights throws
            // here.
            if (UserRights.IndexOf("R") >= 0)
                rights |= FileSystemRights.Read;
            if (UserRights.IndexOf("C") >= 0)
                rights |= FileSystemRights.ChangePermissions;
            if (UserRights.IndexOf("F") >= 0)
                rights |= FileSystemRights.FullControl;
            if (UserRights.IndexOf("W") >= 0)
                rights |= FileSystemRights.Write;
            bool modified;
            // There is no existence check, so a missing directory makes GetAccessControl throw.
            DirectoryInfo folderInfo = new DirectoryInfo(FileName);
            DirectorySecurity aclConfig = folderInfo.GetAccessControl();

            InheritanceFlags inheritFlag = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            // ContainerInherit | ObjectInherit with no propagation flags applies the grant to the
            // folder itself, its subfolders and its files.
            FileSystemAccessRule accessRole = new FileSystemAccessRule(Account, rights, inheritFlag, PropagationFlags.None, AccessControlType.Allow);

            // Add merges the rights into an existing allow rule with the same account and flags
            // rather than replacing it.
            aclConfig.ModifyAccessRule(AccessControlModification.Add, accessRole, out modified);
            folderInfo.SetAccessControl(aclConfig);
        }

        /// <summary>
        /// 添加某个文件夹的安全组
        /// </summary>
        /// <param name="FileName">文件夹目录</param>
        /// <param name="Account">需要添加的账户名</param>
        /// <param name="Rights">授予的权限</param>
        public static void AddDirectorySecurity(string FileName, string Account, FileSystemRights Rights)
        {
            bool modified;
            DirectoryInfo folderInfo = new DirectoryInfo(FileName);
            DirectorySecurity aclConfig = folderInfo.GetAccessControl();
            InheritanceFlags inheritFlag = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            // Same rule shape as the string overload, taking the rights mask directly.
            FileSystemAccessRule accessRole = new FileSystemAccessRule(Account, Rights, inheritFlag, PropagationFlags.None, AccessControlType.Allow);
            aclConfig.ModifyAccessRule(AccessControlModification.Add, accessRole, out modified);
            folderInfo.SetAccessControl(aclConfig);
        }
    }
}
