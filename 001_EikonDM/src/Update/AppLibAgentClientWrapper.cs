/*
 * Adapts the component agent client to the IAppLibAgentClientWrapper interface by turning its COM
 * component records into ComponentData. Records missing a name, version or path are dropped. The
 * Try methods report success as a boolean, and GetComponentVersion collapses every failure into
 * version 0.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppLibAgentClient;
using EikonDM.Interfaces;
using EikonDM.Utilities;

namespace EikonDM.Update
{
    public class AppLibAgentClientWrapper : IAppLibAgentClientWrapper
    {
        private readonly IEikonDMAppLibAgentClient _theAgent;

        public AppLibAgentClientWrapper()
        {
            // The agent is created through ObjectManager. If creation yields nothing, or an object
            // of another type, the field stays null.
            var client = ObjectManager.Instance.CreateInstanceFromInterface(typeof (IEikonDMAppLibAgentClient));
            if (client != null)
            {
                _theAgent = client as IEikonDMAppLibAgentClient;
            }
        }

        /// <summary>
        /// Returns true only when the agent reports RT_OK and the record has a nonblank name,
        /// version and path.
        /// </summary>
        public bool TryGetComponentSync(string componentName, out ComponentData componentData)
        {
            componentData = null;
            if (string.IsNullOrEmpty(componentName))
            {
                return false;
            }

            CoComponent component;
            var ret = _theAgent.GetComponentSync(componentName, out component);
            if (ret == ResultType.RT_OK)
            {
                componentData = CreateComponentData(component);
            }

            return componentData != null;
        }

        public ComponentData CreateComponentData(CoComponent component)
        {
            if (component == null || string.IsNullOrWhiteSpace(component.Name) ||
                string.IsNullOrWhiteSpace(component.Version) || string.IsNullOrWhiteSpace(component.Path))
            {
                return null;
            }

            return new ComponentData
            {
                Name = component.Name,
                Version = component.Version,
                AssemblyPath = component.Path
            };
        }

        /// <summary>
        /// Asks for components of every type. Incomplete records are filtered out, and the result
        /// is false when the agent fails or no complete record remains.
        /// </summary>
        public bool TryGetComponentListSync(out List<ComponentData> componentDatas)
        {
            componentDatas = null;
            CoComponent[] components;

            var ret = _theAgent.GetComponentListSync(ComponentType.CT_All, out components);

            if (ret != ResultType.RT_OK)
            {
                return false;
            }

            componentDatas = components.Select(CreateComponentData).Where(componentData => componentData != null).ToList();

            return componentDatas.Count > 0;
        }

        /// <summary>
        /// Finds the first listed component with that exact name. A missing component, an agent
        /// failure or an unparseable version gives 0.0, which the updater treats as "no newer
        /// version".
        /// </summary>
        public Version GetComponentVersion(string componentName)
        {
            try
            {
                List<ComponentData> componentDatas;
                if (TryGetComponentListSync(out componentDatas))
                {
                    var component = componentDatas.FirstOrDefault(c => c.Name == componentName);
                    if (component != null)
                    {
                        return new Version(component.Version);
                    }
                }
            }
            catch
            {
            }

            return new Version();
        }
    }
}
