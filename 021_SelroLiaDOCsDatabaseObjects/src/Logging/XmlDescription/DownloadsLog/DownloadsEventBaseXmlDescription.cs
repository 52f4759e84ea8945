/*
 * Holds the base data of a download log event under a DownloadEvent root: the client address, MAC
 * address and path of the download.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DownloadsLog
{
    [Serializable]
    [XmlRoot("DownloadEvent")]
    [XmlInclude(typeof(DownloadsEventBaseXmlDescription))]
    public class DownloadsEventBaseXmlDescription : IInternalStateDump
    {
        public DownloadsEventBaseXmlDescription()
        {
        }

        public DownloadsEventBaseXmlDescription(string clientAddress, string macAddress, string path)
        {
            ClientAddress = clientAddress;
            MacAddress = macAddress;
            Path = path;
        }

        public string ClientAddress { get; set; }

        public string MacAddress { get; set; }

        public string Path { get; set; }

        public virtual string GetDump()
        {
            // Uses the runtime type name, so a subclass that does not override this method still
            // reports its own type.
            return $"Type: {this.GetType().Name}; ClientAddress = {ClientAddress}; MacAddress = {MacAddress}; Path = {Path}";
        }
    }
}
