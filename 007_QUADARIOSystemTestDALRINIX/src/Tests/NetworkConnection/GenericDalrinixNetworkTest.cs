/*
 * Checks whether one configured host can be reached and reports the outcome as a single test case.
 * GetValue fills a DalrinixNetworkTestResult: HTTP and HTTPS targets go through CheckHttpsAccess
 * with the optional proxy, and any other connection type goes through CheckTcpAccess. It also
 * publishes result variables and a RawValue. ProcessValue must run afterwards, because it reads
 * the result object GetValue created to set the status, description and result list. The clipboard
 * text joins the title and description.
 */
using System.Collections.Generic;
using System.Net;

using QUADARIO.SystemTest.Core;
using QUADARIO.SystemTest.Core.Dalrinix;
using QUADARIO.SystemTest.DALRINIX.Util;

namespace QUADARIO.SystemTest.DALRINIX.Tests.NetworkConnection
{
	/// <summary>
	/// This standard DALRINIX Network test detects host accessibility.
	/// </summary>
	public class GenericDalrinixNetworkTest : DalrinixNetworkTestBase, ICustomizableClipboardTestCase
	{
		private const string NotAvailableText = "n/a";
		private readonly DalrinixNetworkTest _networkTestInfo; 
								   
		private DalrinixNetworkTestResult _networkTestResult;
		private string _proxyIP;
		private int? _proxyPort;

        public GenericDalrinixNetworkTest(DalrinixNetworkTest networkTestInfo, string testId, string groupId, string groupName, string proxyIP, int? proxyPort)
		{
			// The title ends in ": " so that the clipboard text, built from title plus
			// description, reads as one line.
			this._title = "Accessing to " + networkTestInfo.HostName + ": ";
			this._groupId = groupId;
			this._testId = testId;
			this._helpId = _testId;
			this._defaultDescription = null;
			this._defaultRecommendation = null;
			this._groupName = groupName;
			this._proxyIP = proxyIP;
			this._proxyPort = proxyPort;

			this._networkTestInfo = networkTestInfo; 
		   
			this.IsHelpAvailable = false;
		}

		protected override void GetValue()
		{
            // The client public IP starts as "n/a" and is only replaced on the HTTP or HTTPS path.
            _networkTestResult = new DalrinixNetworkTestResult()
            {
                ClientPublicIpAddress = NotAvailableText,
                IpAddressType =_networkTestInfo.CheckIpAddressType(),
                ResolvedIpAddress = _networkTestInfo.ResolvedIpAddress,
            };

            HttpStatusCode? statusCode = null;
            WebException webException = null;
            // Starts as "n/a" rather than empty, so on the TCP path the ClientPublicIP variable
            // below is still set, with the value "n/a".
            string ipAddress = NotAvailableText;
            switch (_networkTestInfo.ConnectionType)
            {
                case CheckConnectionType.Http:
                case CheckConnectionType.Https:
                    _networkTestResult.IsAccessible = _networkTestInfo.CheckHttpsAccess(out statusCode, out webException, out ipAddress, _proxyIP, _proxyPort);
                    _networkTestResult.ClientPublicIpAddress = string.IsNullOrEmpty(ipAddress) ? NotAvailableText : ipAddress;
                    break;
                // Only the HTTP and HTTPS paths are given the proxy address and port; the TCP
                // check is called without them.
                default:
                    _networkTestResult.IsAccessible =_networkTestInfo.CheckTcpAccess();
                    break;
            }
			 
            // Set Test Result varialbles
			SetVariable("ResolvedServerIp", _networkTestResult.ResolvedIpAddress);
            // Each optional variable is set only when the check produced it; for example a TCP
            // check leaves statusCode and webException null, so StatusCode and WebException are
            // never set.
            if(statusCode.HasValue)
			    SetVariable("StatusCode", statusCode.ToString());
            if (webException != null)
                SetVariable("WebException", webException.Status.ToString());
            if (!string.IsNullOrEmpty(ipAddress))
			    SetVariable("ClientPublicIP", ipAddress);
            SetVariable("ServerIpType", _networkTestResult.IpAddressType.ToString());


            RawValue = "Host accessible: " + _networkTestResult.IsAccessible;
		}

	   protected override void ProcessValue()
		{
            _resultID = "NetworkTestCaseFinished";
            // _networkTestResult is null until GetValue has run, so calling this first throws.
            _status = _networkTestResult.IsAccessible ? TestStatus.Success : TestStatus.Failure;
			_description = _networkTestResult.ToString();

            this.DalrinixNetworkTestResults = new List<DalrinixNetworkTestResult>(1) { _networkTestResult };
		}

		string ICustomizableClipboardTestCase.GetClipboard()
		{
			// Title already ends with ": ", giving text such as "Accessing to host: " followed by
			// the result description.
			return string.Format("{0}{1}", this.Title, this.Description);
		}
	}
}
