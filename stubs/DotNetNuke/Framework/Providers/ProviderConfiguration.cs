// Stand-in for DotNetNuke (DNN host): ProviderConfiguration and Provider, written from the module's calls.
// They read the site's <dotnetnuke><data defaultProvider="..."><providers><add .../></providers></data></dotnetnuke>
// section from web.config (or the application's .config file).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        private readonly NameValueCollection _attributes = new NameValueCollection();

        public Provider(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                _attributes.Add(attribute.Name, attribute.Value);
            }
        }

        public NameValueCollection Attributes { get { return _attributes; } }
    }

    public class ProviderConfiguration
    {
        private readonly Hashtable _providers = new Hashtable();

        public string DefaultProvider { get; private set; }

        /// <summary>Providers by name; each value is a Provider.</summary>
        public Hashtable Providers { get { return _providers; } }

        /// <summary>The provider configuration of one section ("data", ...) under &lt;dotnetnuke&gt;, or null when absent.</summary>
        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }

        internal void LoadValuesFromConfigurationXml(XmlNode node)
        {
            XmlAttribute defaultProvider = node.Attributes["defaultProvider"];
            DefaultProvider = defaultProvider == null ? null : defaultProvider.Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "providers")
                {
                    foreach (XmlNode entry in child.ChildNodes)
                    {
                        if (entry.NodeType != XmlNodeType.Element) continue;
                        string name = entry.Attributes["name"] == null ? null : entry.Attributes["name"].Value;
                        if (name == null) continue;
                        switch (entry.Name)
                        {
                            case "add":
                                _providers[name] = new Provider(entry.Attributes);
                                break;
                            case "remove":
                                _providers.Remove(name);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Section handler for the &lt;dotnetnuke&gt; group's sections, registered in web.config as
    /// &lt;section name="data" type="DotNetNuke.Framework.Providers.ProviderConfigurationHandler, DotNetNuke" /&gt;.
    /// </summary>
    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public virtual object Create(object parent, object context, XmlNode node)
        {
            var configuration = new ProviderConfiguration();
            configuration.LoadValuesFromConfigurationXml(node);
            return configuration;
        }
    }
}
