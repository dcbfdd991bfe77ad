using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElriVik
{
    /// <summary>
    /// One cache line: the classifier's "lp_ddc" stream, widened by the scan with the file's path,
    /// times, server and profile id.
    /// </summary>
    [XmlRoot("ps")]
    public class PatternCollection
    {
        [XmlElement("fp")]
        public string FilePath { get; set; }

        /// <summary>
        /// yyyy_MM_dd_HH_mm_ss_tt
        /// </summary>
        [XmlElement("lmdt")]
        public string LastModificationTime { get; set; }

        [XmlElement("lat")]
        public string LastAccessedTime { get; set; }

        [XmlElement("srv")]
        public string ServerName { get; set; }

        [XmlElement("pr")]
        public string ProfileId { get; set; }

        [XmlElement("p")]
        public List<PatternDDC> Patterns { get; set; }
    }

    public class PatternDDC
    {
        [XmlElement("n")]
        public string Name { get; set; }

        [XmlElement("rl")]
        public int RiskLevel { get; set; }
    }
}
