// Stand-in for Microsoft.Web.Administration, the API of IIS's configuration, which no package
// registry serves. It holds only the members that IIS7Manager calls and works on a real
// applicationHost.config file: %windir%\system32\inetsrv\config\applicationHost.config, so the
// windir environment variable says which folder holds it (off Windows, point it at a folder of
// your own). Every object reads and writes the XML of the one ServerManager it came from;
// CommitChanges saves that XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        public const string ApplicationHostConfigurationPath =
            @"%windir%\system32\inetsrv\config\applicationHost.config";

        private readonly string path;
        private readonly XmlDocument document = new XmlDocument();

        public ServerManager()
        {
            path = Environment.ExpandEnvironmentVariables(ApplicationHostConfigurationPath);
            document.Load(path);
        }

        public List<Site> Sites
        {
            get
            {
                List<Site> sites = new List<Site>();
                foreach (XmlElement site in document.SelectNodes("/configuration/system.applicationHost/sites/site"))
                    sites.Add(new Site(site));
                return sites;
            }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(document);
        }

        public void CommitChanges()
        {
            document.Save(path);
        }

        internal static List<XmlElement> ChildElements(XmlElement parent, string name)
        {
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement && (name == null || node.Name == name))
                    children.Add((XmlElement)node);
            return children;
        }

        internal static XmlElement ChildElement(XmlElement parent, string name, bool create)
        {
            List<XmlElement> children = ChildElements(parent, name);
            if (children.Count > 0 || !create)
                return children.Count > 0 ? children[0] : null;
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        internal static XmlElement NamedChild(XmlElement parent, string elementName, string name)
        {
            foreach (XmlElement child in ChildElements(parent, elementName))
                if (child.GetAttribute("name") == name)
                    return child;
            return null;
        }
    }

    public class Site
    {
        private readonly XmlElement element;

        internal Site(XmlElement element)
        {
            this.element = element;
        }

        public long Id
        {
            get { return long.Parse(element.GetAttribute("id"), CultureInfo.InvariantCulture); }
        }

        public string Name
        {
            get { return element.GetAttribute("name"); }
        }

        public List<Application> Applications
        {
            get { return ServerManager.ChildElements(element, "application").ConvertAll(e => new Application(e)); }
        }

        public List<Binding> Bindings
        {
            get
            {
                XmlElement bindings = ServerManager.ChildElement(element, "bindings", false);
                if (bindings == null)
                    return new List<Binding>();
                return ServerManager.ChildElements(bindings, "binding").ConvertAll(e => new Binding(e));
            }
        }
    }

    public class Application
    {
        private readonly XmlElement element;

        internal Application(XmlElement element)
        {
            this.element = element;
        }

        public string Path
        {
            get { return element.GetAttribute("path"); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(element); }
        }
    }

    public class VirtualDirectoryCollection : List<VirtualDirectory>
    {
        private readonly XmlElement application;

        internal VirtualDirectoryCollection(XmlElement application)
        {
            this.application = application;
            foreach (XmlElement vd in ServerManager.ChildElements(application, "virtualDirectory"))
                base.Add(new VirtualDirectory(vd));
        }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            XmlElement vd = application.OwnerDocument.CreateElement("virtualDirectory");
            vd.SetAttribute("path", path);
            vd.SetAttribute("physicalPath", physicalPath);
            application.AppendChild(vd);
            VirtualDirectory added = new VirtualDirectory(vd);
            base.Add(added);
            return added;
        }
    }

    public class VirtualDirectory
    {
        private readonly XmlElement element;

        internal VirtualDirectory(XmlElement element)
        {
            this.element = element;
        }

        public string Path
        {
            get { return element.GetAttribute("path"); }
        }

        public string PhysicalPath
        {
            get { return element.GetAttribute("physicalPath"); }
            set { element.SetAttribute("physicalPath", value); }
        }
    }

    /// <summary>
    /// bindingInformation is "address:port:host"; "*" (or nothing) as the address means any.
    /// </summary>
    public class Binding
    {
        private readonly XmlElement element;

        internal Binding(XmlElement element)
        {
            this.element = element;
        }

        public string Protocol
        {
            get { return element.GetAttribute("protocol"); }
        }

        public string Host
        {
            get { return Part(2); }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                string address = Part(0);
                return new IPEndPoint(
                    address == "*" || address.Length == 0 ? IPAddress.Any : IPAddress.Parse(address),
                    int.Parse(Part(1), CultureInfo.InvariantCulture));
            }
        }

        private string Part(int index)
        {
            // The split is on every colon, so an IPv6 binding such as "[::1]:80:" gives the wrong
            // parts here, while IIS's own Binding reads it correctly.
            string[] parts = element.GetAttribute("bindingInformation").Split(':');
            return index < parts.Length ? parts[index] : "";
        }
    }

    public class Configuration
    {
        private readonly XmlDocument document;

        internal Configuration(XmlDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// A section the file doesn't hold yet is made empty, as the schema would give it.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            XmlElement element = document.DocumentElement;
            // Any path is built here, declared or not, whereas the real GetSection throws for a
            // section that has no declaration in configSections.
            foreach (string name in sectionPath.Split('/'))
                element = ServerManager.ChildElement(element, name, true);
            return new ConfigurationSection(element);
        }

        public SectionGroup RootSectionGroup
        {
            get { return new SectionGroup(ServerManager.ChildElement(document.DocumentElement, "configSections", true)); }
        }
    }

    public class SectionGroup
    {
        private readonly XmlElement element;

        internal SectionGroup(XmlElement element)
        {
            this.element = element;
        }

        public SectionGroupCollection SectionGroups
        {
            get { return new SectionGroupCollection(element); }
        }

        public SectionDefinitionCollection Sections
        {
            get { return new SectionDefinitionCollection(element); }
        }
    }

    public class SectionGroupCollection
    {
        private readonly XmlElement parent;

        internal SectionGroupCollection(XmlElement parent)
        {
            this.parent = parent;
        }

        public SectionGroup this[string name]
        {
            get
            {
                XmlElement group = ServerManager.NamedChild(parent, "sectionGroup", name);
                return group == null ? null : new SectionGroup(group);
            }
        }
    }

    public class SectionDefinitionCollection
    {
        private readonly XmlElement parent;

        internal SectionDefinitionCollection(XmlElement parent)
        {
            this.parent = parent;
        }

        public SectionDefinition this[string name]
        {
            get
            {
                XmlElement section = ServerManager.NamedChild(parent, "section", name);
                return section == null ? null : new SectionDefinition(section);
            }
        }
    }

    public class SectionDefinition
    {
        private readonly XmlElement element;

        internal SectionDefinition(XmlElement element)
        {
            this.element = element;
        }

        public string OverrideModeDefault
        {
            get { return element.GetAttribute("overrideModeDefault"); }
            set { element.SetAttribute("overrideModeDefault", value); }
        }
    }

    public class ConfigurationElement
    {
        internal readonly XmlElement element;

        internal ConfigurationElement(XmlElement element)
        {
            this.element = element;
        }

        public ConfigurationAttributeCollection Attributes
        {
            get { return new ConfigurationAttributeCollection(element); }
        }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set
            {
                // Any attribute name is written here, while the real indexer throws for a name the
                // schema doesn't define.
                element.SetAttribute(attributeName, value is bool
                    ? value.ToString().ToLowerInvariant()
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Null for an attribute the element doesn't hold.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            // The real API gives the schema's default value for an attribute that is set nowhere
            // and throws for a name the schema doesn't define; this stub gives null in both cases.
            return element.HasAttribute(attributeName) ? element.GetAttribute(attributeName) : null;
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            return new ConfigurationElementCollection(ServerManager.ChildElement(element, collectionName, true));
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XmlElement element) : base(element)
        {
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(element);
        }
    }

    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XmlElement element) : base(element)
        {
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(element.OwnerDocument.CreateElement(elementTagName));
        }

        public ConfigurationElement Add(ConfigurationElement child)
        {
            // The child is appended with no key check, so a duplicate gives a second element here,
            // where the real collection throws on a duplicate entry.
            element.AppendChild(child.element);
            return child;
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            // Every child element is yielded, clear and remove included, whereas the real
            // collection applies those elements rather than listing them as entries.
            foreach (XmlElement child in ServerManager.ChildElements(element, null))
                yield return new ConfigurationElement(child);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationAttributeCollection
    {
        private readonly XmlElement element;

        internal ConfigurationAttributeCollection(XmlElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Null for an attribute the element doesn't hold.
        /// </summary>
        public ConfigurationAttribute this[string attributeName]
        {
            get { return element.HasAttribute(attributeName) ? new ConfigurationAttribute(element.GetAttributeNode(attributeName)) : null; }
        }
    }

    public class ConfigurationAttribute
    {
        private readonly XmlAttribute attribute;

        internal ConfigurationAttribute(XmlAttribute attribute)
        {
            this.attribute = attribute;
        }

        public object Value
        {
            get { return attribute.Value; }
        }
    }
}
