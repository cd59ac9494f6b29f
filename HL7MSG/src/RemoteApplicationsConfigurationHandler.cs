using System;
using System.Configuration;

namespace HL7MSG
{
    /// <summary>
    /// The RemoteApplications section of a configuration file: the list of partner applications.
    /// </summary>
    public class RemoteApplicationsConfigurationHandler : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public RemoteApplicationsCollection RemoteApplications
        {
            get { return (RemoteApplicationsCollection)base[""]; }
        }
    }

    /// <summary>
    /// The partner entries, written as &lt;add .../&gt; elements. An entry is keyed by name, host,
    /// facility and port, as RemoteApplicationElement.IsEqual compares them.
    /// </summary>
    [ConfigurationCollection(typeof(RemoteApplicationElement))]
    public class RemoteApplicationsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RemoteApplicationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            RemoteApplicationElement rae = (RemoteApplicationElement)element;
            return rae.RemoteApplicationName + "|" + rae.RemoteApplicationHostName + "|" + rae.RemoteApplicationFacility + "|" + rae.RemoteApplicationPort;
        }

        public RemoteApplicationElement this[int index]
        {
            get { return (RemoteApplicationElement)BaseGet(index); }
        }

        public void Add(RemoteApplicationElement element)
        {
            BaseAdd(element);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
    }
}
