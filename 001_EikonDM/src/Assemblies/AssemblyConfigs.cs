/*
 * Holds a list of assembly entries, serialized under an "Assemblies" root, that AddConfig keeps
 * unique by Name, so a later entry replaces an earlier one. Lookups and removals match names
 * exactly and case-sensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EikonDM.Assemblies
{
    [Serializable]
    [XmlRoot("Assemblies")]
    public class AssemblyConfigs : List<AssemblyConfig>
    {
        /// <summary>
        /// Null is ignored. Removing any entry with the same name first means the last entry added
        /// for a name wins.
        /// </summary>
        public void AddConfig(AssemblyConfig config)
        {
            if (config == null)
            {
                return;
            }

            RemoveConfig(config.Name);
            Add(config);
        }

        /// <summary>
        /// Entries are merged one at a time through AddConfig, so same-named entries in the
        /// incoming list overwrite the current ones in order.
        /// </summary>
        public void AddConfigs(AssemblyConfigs configs)
        {
            if (configs == null)
            {
                return;
            }

            foreach (AssemblyConfig config in configs)
            {
                AddConfig(config);
            }
        }

        public AssemblyConfig GetConfig(string name)
        {
            // Returns the first entry whose name matches. A null or empty name returns null
            // without searching.
            return !string.IsNullOrEmpty(name) ? this.FirstOrDefault(config => config.Name == name) : null;
        }

        public int RemoveConfig(string name)
        {
            // Returns how many entries were removed, which is 0 for a null or empty name.
            return !string.IsNullOrEmpty(name) ? RemoveAll(config => config.Name == name) : 0;
        }
    }
}
