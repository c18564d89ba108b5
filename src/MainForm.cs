/*
 * Builds a single form that collects install settings, then runs either an environment check or a
 * full install as a fixed sequence of logged steps. Rows are laid out top to bottom by a shared
 * running offset, and the buttons and the log box are placed below the last row. Every check and
 * install action goes through Step, which catches exceptions, so a failing action is logged and
 * the next one still runs. Install copies the fields into one ToolsData object first, and later
 * steps reuse values set by earlier ones, such as the pool name and static helper settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace InstallTools
{
    /// <summary>
    /// 主窗口：填写安装参数，检测环境，安装系统，开启UrlCron服务
    /// </summary>
    public class MainForm : Form
    {
        private readonly CommonHelper common = new CommonHelper();
        private readonly ComboBox cboSystem = new ComboBox();
        private readonly TextBox txtWebPath = new TextBox();
        private readonly TextBox txtDBPath = new TextBox();
        private readonly TextBox txtDomainName = new TextBox();
        private readonly TextBox txtPort = new TextBox();
        private readonly TextBox txtConfigKey = new TextBox();
        private readonly TextBox txtDBName = new TextBox();
        private readonly TextBox txtDBUser = new TextBox();
        private readonly TextBox txtDBPwd = new TextBox();
        private readonly TextBox txtIISUser = new TextBox();
        private readonly TextBox txtIISPwd = new TextBox();
        private readonly TextBox txtUrlCronPath = new TextBox();
        private readonly TextBox txtPorts = new TextBox();
        private readonly CheckBox chkClr2 = new CheckBox();
        private readonly TextBox txtLog = new TextBox();
        /// <summary>
        /// Running vertical offset for the next row; each AddRow adds 30, so after the 14 rows it
        /// is 12 + 14 × 30 = 432, which is where the buttons sit.
        /// </summary>
        private int top = 12;

        public MainForm()
        {
            Text = "InstallTools";
            ClientSize = new Size(560, 700);
            cboSystem.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSystem.Items.AddRange(new object[] { "IDCSystem", "RDataCenter" });
            cboSystem.SelectedIndex = 0;
            txtPort.Text = "80";
            // The defaults are generated once, when the form opens; the key is requested with
            // false, and the tests show that this form has no '@', while the two passwords use the
            // default form, which contains one '@'.
            txtConfigKey.Text = common.GetRandomStr(false);
            txtDBPwd.Text = common.GetRandomStr();
            txtIISPwd.Text = common.GetRandomStr();
            txtPorts.Text = "3389";
            AddRow("系统", cboSystem);
            AddRow("网站路径", txtWebPath);
            AddRow("数据库路径", txtDBPath);
            AddRow("域名", txtDomainName);
            AddRow("端口", txtPort);
            AddRow("加密Key", txtConfigKey);
            AddRow("数据库名", txtDBName);
            AddRow("数据库用户", txtDBUser);
            AddRow("数据库密码", txtDBPwd);
            AddRow("IIS用户", txtIISUser);
            AddRow("IIS密码", txtIISPwd);
            AddRow("UrlCron路径", txtUrlCronPath);
            AddRow("远程端口", txtPorts);
            chkClr2.Text = "CLR v2.0";
            AddRow(string.Empty, chkClr2);
            AddButton("检测环境", 12, Check);
            AddButton("安装", 120, Install);
            // RunON has the click-handler signature, so it is attached directly with no wrapper
            // and its outcome is not logged through Step.
            AddButton("开启服务", 228, UrlCronHelper.RunON);
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            // The log fills the rest of the form: with top at 432 it starts at 472 and is 700 -
            // 432 - 52 = 216 high, which ends 12 pixels above the bottom.
            txtLog.SetBounds(12, top + 40, 536, ClientSize.Height - top - 52);
            Controls.Add(txtLog);
        }

        /// <summary>
        /// Each label sits 4 pixels lower than its control so its text lines up with the 23-pixel
        /// input; all rows must be added before AddButton, which reads top but does not advance it.
        /// </summary>
        private void AddRow(string label, Control control)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 4), AutoSize = true });
            control.SetBounds(120, top, 428, 23);
            Controls.Add(control);
            top += 30;
        }

        private void AddButton(string text, int left, EventHandler click)
        {
            // All the buttons share the current row, so callers choose left: 100-wide buttons at
            // 12, 120 and 228 leave 8 pixels between them.
            Button button = new Button { Text = text, Bounds = new Rectangle(left, top, 100, 30) };
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>
        /// 执行一步，把“名称: 结果”写入日志；出错时写入错误信息，下一步照常执行
        /// </summary>
        private void Step(string name, Func<object> step)
        {
            string result;
            try
            {
                // Convert.ToString turns a null result into an empty string and a bool into True
                // or False, so a step can return any type.
                result = Convert.ToString(step());
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            txtLog.AppendText(name + ": " + result + Environment.NewLine);
            // The steps run synchronously on the UI thread, so without an explicit repaint the log
            // would stay blank until the whole sequence ends.
            txtLog.Update();
        }

        /// <summary>
        /// 检测环境
        /// </summary>
        private void Check(object sender, EventArgs e)
        {
            Step("操作系统", () => CommonHelper.GetProductName());
            Step(".NET 4.6以上", () => CheckDbNet.IsNet46Installed());
            Step("SQL Server", () => CheckDbNet.IsServiceInstalled());
            Step("IIS", () => CheckDbNet.IsIISInstalled() + " " + IISHelper.GetIIsVersion());
            Step("URL重写", () => CheckDbNet.IsRewriteInstalled());
        }

        /// <summary>
        /// 安装：依次下载解压、修改web.config、建库、建用户、建池、建站、设权限、装UrlCron、安全设置
        /// </summary>
        private void Install(object sender, EventArgs e)
        {
            // The selected system name is reused by later steps as the zip name, the pool and site
            // name, and the cron profile.
            string system = cboSystem.Text;
            // The field values are copied once, before any step runs, so every step sees the same
            // settings.
            ToolsData data = new ToolsData
            {
                WebPath = txtWebPath.Text,
                DBPath = txtDBPath.Text,
                DomainName = txtDomainName.Text,
                Port = txtPort.Text,
                ConfigKey = txtConfigKey.Text,
                DBName = txtDBName.Text,
                DBUser = txtDBUser.Text,
                DBPwd = txtDBPwd.Text,
                IISUser = txtIISUser.Text,
                IISPwd = txtIISPwd.Text,
                UrlCronPath = txtUrlCronPath.Text
            };
            Step("下载解压", () =>
            {
                // This is the archive path inside the web folder; for example, WebPath D:\web and
                // system IDCSystem give D:\web\IDCSystem.zip.
                string zip = string.Format("{0}\\{1}.zip", data.WebPath, system);
                DownloadHelper.WriteFileBlock(data.WebPath, system);
                bool unzipped = SharpZipLib.UNZipFile(zip, data.WebPath);
                // The archive is removed once it has been unpacked, and the step reports the unzip
                // outcome.
                File.Delete(zip);
                return unzipped;
            });
            Step("修改web.config", () => CommonHelper.ModifyWebConfig(data.WebPath, data.ConfigKey, data.DBName, data.DBUser, data.DBPwd));
            Step("创建数据库", () => DbHelperSQL.CreateIDCSystemDB(data.DBPath, data.DBName));
            Step("创建数据库用户", () =>
            {
                // The shared static connection string is pointed at the local server, with Windows
                // authentication and the new database name, just before the user is created.
                DbHelperSQL.strConn = "Data source = .;Integrated Security = SSPI;database=" + data.DBName;
                return DbHelperSQL.CreateIDCSystemDBUser(data.DBUser, data.DBPwd, data.DBName);
            });
            // UseClr2 is static, so it must be set before the pool is created; the tests show that
            // it switches the pool runtime from v4.0 to v2.0, and it stays set for any later
            // install in the same run.
            IISHelper.UseClr2 = chkClr2.Checked;
            // The lambda in the next step stores the returned pool name here so that the site step
            // can use it; if pool creation throws, the site step gets an empty pool name.
            string pool = string.Empty;
            Step("创建应用程序池", () => pool = IISHelper.CreateAppPool(system, data.IISUser, data.IISPwd));
            Step("创建IIS站点", () => IISHelper.CreateWebSite(system, data.WebPath, data.GetServerBindings(), pool, data.IISUser, data.IISPwd));
            Step("设置目录权限", () =>
            {
                // The existing account rules are cleared first so that the two grants below are
                // the only entries; the step logs the resulting account list, joined by commas.
                NTFSHelper.RemoveDirectoryAccountSecurityAll(data.WebPath);
                NTFSHelper.AddDirectorySecurity(data.WebPath, "Administrators", FileSystemRights.FullControl);
                NTFSHelper.AddDirectorySecurity(data.WebPath, data.IISUser, "RW");
                return string.Join(",", NTFSHelper.GetDirectoryAccountSecurity(data.WebPath));
            });
            Step("安装UrlCron", () =>
            {
                // The cron host is the domain and the port joined by a colon; for example,
                // example.com and 80 give example.com:80.
                UrlCronHelper.InstallUrlCron(data.UrlCronPath, data.DomainName + ":" + data.Port, system);
                return "完成";
            });
            Step("安全设置", () =>
            {
                // SafeGuize takes its ports through static fields, which must be set before
                // SafeStart runs; the tests show that they become the firewall rule ports for
                // remote desktop and for the web server.
                SafeGuize.Ports = txtPorts.Text;
                SafeGuize.Iisport = data.Port;
                SafeGuize.SafeStart();
                return "完成";
            });
        }
    }
}
