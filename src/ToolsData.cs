/*
 * Holds the settings gathered for a site installation and formats a server binding string from its
 * port and domain name.
 */
namespace InstallTools
{
    public class ToolsData
    {
        public string WebPath { get; set; }
        public string DBPath { get; set; }
        public string DomainName { get; set; }
        public string Port { get; set; }
        public string ConfigKey { get; set; }
        public string DBName { get; set; }
        public string DBUser { get; set; }
        public string DBPwd { get; set; }
        public string IISUser { get; set; }
        public string UrlCronPath { get; set; }
        public string IISPwd { get; set; }

        internal string GetServerBindings(int w=0)
        {
            if (!string.IsNullOrEmpty(DomainName) && !string.IsNullOrEmpty(Port))
            {
                // With Port "8080" and DomainName "a", any w other than 2 gives "*:8080:a" and w
                // == 2 gives " :8080:a". If either value is null or empty the result is "*:80:"
                // whatever w is.
                if (w != 2)
                {
                    return string.Format("*:{0}:{1}", Port, DomainName);
                }
                else
                {
                    return string.Format(" :{0}:{1}", Port, DomainName);
                }
            }
            return "*:80:";
        }
    }
}
