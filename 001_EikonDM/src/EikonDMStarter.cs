using System;
using EikonDM.Interfaces;
using EikonDM.Utilities;

namespace TR.EikonDM
{
    /// <summary>
    /// Starts the deployment manager in RDMC.dll with the process's switches; its result is the exit code.
    /// </summary>
    public class EikonDMStarter
    {
        public int Start()
        {
            var parameters = new Parameters(Environment.CommandLine);
            var rdmc = (IRDMC)ObjectManager.Instance.CreateInstanceFromInterface(typeof(IRDMC), parameters.CommandList);
            return rdmc.Execute();
        }
    }
}
