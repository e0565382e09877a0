/*
 * Declares creating new instances for an interface type, and registering or fetching one stored
 * object per type.
 */
using System;

namespace EikonDM.Interfaces
{
    public interface IObjectManager
    {
        object CreateInstanceFromInterface(Type type, params object[] args);
        object GetInstanceFromInterface(Type type);
        void AssociateTypeWithObject(Type type, object obj);
    }
}
