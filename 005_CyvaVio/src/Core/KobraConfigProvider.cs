/*
 * Looks up the "Configuration" property provider through a newly created
 * KobraProviderManagerClass. Problems are reported through the injected ISimpleLog rather than
 * thrown, and any exception turns into a null result. Callers must therefore check for null before
 * using the provider.
 */
using System;
using KobraProviderManager;
using CyvaVio.Core.Logs;
using CyvaVio.Core;

namespace CyvaVio.Core
{
    internal class KobraConfigProvider
    {
        private ISimpleLog _log;

        public KobraConfigProvider(ISimpleLog log)
        {
            _log = log;
        }

        public IKobraPropertyProvider GetConfigProvider()
        {
            try
            {
                KobraProviderManagerClass provMgr = new KobraProviderManagerClass();
                // A manager that is not initialised is only logged; the lookup below still runs.
                if (!provMgr.IsInitialised)
                {
                    string msg = string.Format("{0}: Cannot read configuration properties. KobraProviderManagerClass was not initializsed", GetType().FullName);
                    _log.Log(LogSeverity.Error, null, msg);
                }

                IKobraPropertyProvider provider = provMgr.FindPropertyProvider("Configuration");
                // A null provider is logged and still returned as null, the same as in the
                // exception path.
                if (provider == null)
                {
                    string msg = string.Format("{0}: KobraProviderManager.FindPropertyProvider(\"Configuration\") returned null", GetType().FullName);
                    _log.Log(LogSeverity.Error, null, msg);
                }

                return provider;
            }
            catch (Exception e)
            {
                string msg = string.Format("{0}: Error obtaining configuration provider. {1}", GetType().FullName, e);
                _log.Log(LogSeverity.Error, null, msg);
                return null;
            }
        }
    }
}
