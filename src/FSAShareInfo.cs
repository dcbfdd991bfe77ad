namespace ElriVik
{
    /// <summary>
    /// A share registered by EnumerateFilesInFolders: its UNC path, the local folder behind it and
    /// the credentials used to reach it.
    /// </summary>
    public class FSAShareInfo
    {
        public string DomainNameWithUserName { get; set; }

        public string Password { get; set; }

        public string LogicalPath { get; set; }

        public string SharePath { get; set; }

        public string ServerIP { get; set; }

        public string ServerName { get; set; }
    }
}
