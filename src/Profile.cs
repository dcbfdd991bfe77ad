using System.Collections.Generic;

namespace ElriVik
{
    /// <summary>
    /// One profiles\*.xml file, read by XMLManager.XMLParser.
    /// </summary>
    public class Profile
    {
        public int ProfileID { get; set; }

        public Dataset Dataset { get; set; }
    }

    public class Dataset
    {
        public string Component { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// Encrypted as Common.DecryptString reads it.
        /// </summary>
        public string Password { get; set; }

        public List<Sharefolder> Sharefolders { get; set; }
    }

    public class Sharefolder
    {
        public string FolderPath { get; set; }

        public string Server { get; set; }
    }
}
