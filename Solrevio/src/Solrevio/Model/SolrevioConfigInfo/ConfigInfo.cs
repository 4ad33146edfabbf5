/*
 * Maps a service-list XML document onto plain classes for XmlSerializer and loads it from the path
 * given by UserSettings.GetServiceListPath. The root holds a service-group list and a slave-node
 * list; nested lists map to repeated child elements, while ids, labels, host names and ports come
 * from attributes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SCSettings;

namespace Solrevio.Model.SolrevioConfigInfo
{
    [XmlRoot("ConfigInfo")]
    public class ConfigInfo
    {
        [XmlElement("ServiceGroupList")] public ServiceGroupList ServiceGroupList { get; set; }

        [XmlElement("SlaveNodeList")] public SlaveNodeList SlaveNodeList { get; set; }

        /// <summary>
        /// Reads the whole file, then deserializes it; a missing file, malformed XML or a value
        /// that can't convert (such as a non-numeric ProtocolVersion) is caught, its message
        /// written to the console, and null returned, so callers must check for null.
        /// </summary>
        public static ConfigInfo Deserialize()
        {
            ConfigInfo configInfo = null;
            try
            {
                string xml = File.ReadAllText(UserSettings.GetServiceListPath());
                var serializer = new XmlSerializer(typeof(ConfigInfo));
                configInfo = (ConfigInfo)serializer.Deserialize(new StringReader(xml));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return configInfo;
        }
    }

    public class ServiceGroupList
    {
        [XmlElement("ServiceGroup")] public ProductGroup[] ProductGroup { get; set; }
    }

    public class ServiceList
    {
        [XmlElement("Service")] public Service[] Service { get; set; }
    }

    public class Service
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("label")] public string Label { get; set; }
        [XmlElement("ServiceModifier")] public ServiceModifier ServiceModifier { get; set; }

        [XmlElement("HostList")] public HostList HostList { get; set; }
    }

    public class HostList
    {
        [XmlElement("Host")] public Host[] Host { get; set; }
    }

    public class Host
    {
        [XmlAttribute("hostname")] public string HostName { get; set; }
        /// <summary>
        /// Port is kept as text, so no numeric check happens on load.
        /// </summary>
        [XmlAttribute("port")] public string Port { get; set; }
    }

    public class SlaveNodeList
    {
        [XmlElement("SlaveNode")] public SlaveNode[] SlaveNode { get; set; }
    }

    public class SlaveNode
    {
        [XmlElement("ProtocolVersion")] public int ProtocolVersion { get; set; }
        [XmlElement("IsValidSharedWorkdir")] public bool IsValidSharedWorkdir { get; set; }
    }
}
