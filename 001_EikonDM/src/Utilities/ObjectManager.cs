/*
 * Acts as a process-wide factory and registry. CreateInstanceFromInterface builds a new object for
 * one of three fixed interface mappings, while a separate table holds objects registered per type.
 * Created objects are not put into that table, so GetInstanceFromInterface returns only what
 * AssociateTypeWithObject stored.
 */
using System;
using System.Collections.Generic;
using EikonDM.Interfaces;
using EikonDM.Update;

namespace EikonDM.Utilities
{
    internal class ObjectManager : IObjectManager
    {
        private Dictionary<Type, object> _objectTable = new Dictionary<Type, object>();

        /// <summary>
        /// Created once by the static initializer; Instance returns this same object on every call.
        /// </summary>
        private static IObjectManager _instance = new ObjectManager();

        public static IObjectManager Instance => _instance;

        /// <summary>
        /// Fixed interface-to-class map. An interface that is not listed here gets null from
        /// CreateInstanceFromInterface.
        /// </summary>
        private readonly Dictionary<Type, Type> _typeMappingTableDictionary = new Dictionary<Type, Type>
        {
            { typeof(IRDMC), typeof(RDMC) },
            { typeof(IEikonDMAppLibAgentClient), typeof(EikonDMAppLibAgentClient) },
            { typeof(IAppLibAgentClientWrapper), typeof(AppLibAgentClientWrapper) }
        };

        public object CreateInstanceFromInterface(Type interfaceType, params object[] args)
        {
            if (!_typeMappingTableDictionary.TryGetValue(interfaceType, out Type realType))
            {
                return null;
            }

            // Both public and non-public constructors are eligible, and args selects the overload.
            // EikonLibraryHelper passes one List<string>, so args holds that single list and binds
            // to RDMC(IEnumerable<string>). If no constructor matches, MissingMethodException is
            // thrown.
            return Activator.CreateInstance(realType, System.Reflection.BindingFlags.CreateInstance |
                                                      System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                                                      System.Reflection.BindingFlags.Instance, null, args, null);
        }

        public object GetInstanceFromInterface(Type type)
        {
            return _objectTable.ContainsKey(type) ? _objectTable[type] : null;
        }

        /// <summary>
        /// Null objects are ignored, so an existing entry cannot be cleared; a second call for the
        /// same type replaces the stored object.
        /// </summary>
        public void AssociateTypeWithObject(Type type, object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (!_objectTable.ContainsKey(type))
            {
                _objectTable.Add(type, obj);
            }
            else
            {
                _objectTable[type] = obj;
            }
        }
    }
}
