/*
 * Signs on to and off the platform through an IRDMC from ObjectManager, but only when the parsed
 * parameters ask for a silent, SSO-enabled automatic update check. Connect records success in
 * IsSignedOn, and Disconnect acts only while that flag is set, so Connect has to run first. Each
 * call builds a fresh IRDMC from the same command list; the native calls behind it are static, so
 * the two instances need not be the same.
 */
using System.Linq;
using EikonDM.Interfaces;
using EikonDM.Utilities;

namespace EikonDM.Update
{
    public class EikonLibraryHelper : IEikonLibraryHelper
    {
        private readonly IParameters _parameters;

        internal EikonLibraryHelper(IParameters parameters)
        {
            _parameters = parameters;
            IsSignedOn = false;
        }

        public void Connect()
        {
            if (!RequireCheckUpdateWithEikonLibrary)
            {
                return;
            }

            //Connect to the Eikon Platform.
            if (!(ObjectManager.Instance.CreateInstanceFromInterface(typeof(IRDMC), _parameters.CommandList) is IRDMC rdmc))
            {
                return;
            }
            // Only a zero code counts as signed on; any other code, or a failed creation above,
            // leaves IsSignedOn false.
            IsSignedOn = rdmc.ConnectToPlatform() == RDMC.ErrorCodeNoError;
        }

        public void Disconnect()
        {
            if (!IsSignedOn)
            {
                return;
            }

            if (!(ObjectManager.Instance.CreateInstanceFromInterface(typeof(IRDMC), _parameters.CommandList) is IRDMC rdmc))
            {
                return;
            }

            //Disconnect to the Eikon Platform.
            rdmc.DisconnectFromPlatform();
            // Cleared whatever the native call returned, so a second Disconnect does nothing.
            IsSignedOn = false;
        }

        /// <summary>
        /// True only for _silentMode=1, _sso=1 and _execute=CHECKUPDATE, with the manual-check
        /// value excluded; Parameters supplies _sso=1 when neither 1 nor 0 was given.
        /// </summary>
        private bool RequireCheckUpdateWithEikonLibrary =>
            _parameters.Contains(ParameterKey.SilentMode, ParameterValue.Enable) &&
            _parameters.Contains(ParameterKey.SSO, ParameterValue.Enable) &&
            _parameters.Contains(ParameterKey.Execute, ParameterValue.CheckUpdate) &&
            !_parameters.Contains(ParameterKey.Execute, ParameterValue.CheckUpdateManual);

        public bool NeedUpdate => RequireCheckUpdateWithEikonLibrary;

        public bool IsSignedOn { get; private set; }
    }
}
