/*
 * Declares try-style synchronous lookups of one component or the full component list, plus a
 * version query by component name.
 */
using System.Collections.Generic;
using System;

namespace EikonDM.Interfaces
{
    public interface IAppLibAgentClientWrapper
    {
        bool TryGetComponentSync(string componentName, out ComponentData componentData);
        bool TryGetComponentListSync(out List<ComponentData> componentDatas);
        Version GetComponentVersion(string componentName);
    }
}
