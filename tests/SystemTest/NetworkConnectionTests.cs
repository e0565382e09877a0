/*
 * Runs the generic network connection test and the TCP check in NetworkUtil against loopback
 * listeners.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using QUADARIO.SystemTest;
using QUADARIO.SystemTest.DALRINIX;
using QUADARIO.SystemTest.DALRINIX.Tests.NetworkConnection;
using QUADARIO.SystemTest.DALRINIX.Util;
using Xunit;

namespace Tests.SystemTest
{
    public class NetworkConnectionTests
    {
        [Theory]
        [InlineData("localhost", "tcp", TestStatus.Success, "Host accessible: True; server IP: 127.0.0.1 (Internet)")]
        [InlineData("no-such-host.invalid", "https", TestStatus.Failure, "Host accessible: False; server IP: n/a (Unknown)")]
        public void Connection_test_reports_reachability_and_address_type(string fqdn, string protocol, TestStatus status, string description)
        {
            // A loopback listener on port 443 runs for both rows; the localhost row is expected to
            // reach it and report Success.
            var listener = new TcpListener(IPAddress.Loopback, 443);
            listener.Start();
            try
            {
                var item = new DalrinixConnectivityItem
                {
                    TestId = "Dalrinix.Network.Connection.Test", Fqdn = fqdn, Protocol = protocol, Url = "/", TimeoutInSeconds = 5,
                    InternetIp = new List<string> { "127.0.0.1" }, DeliveryDirectIp = new List<string>()
                };
                var test = new GenericDalrinixNetworkTest(new DalrinixNetworkTest(item), item.TestId, "group", "Group", null, null);
                test.Run();

                Assert.Equal(status, test.Status);
                // StartsWith allows any further text after the reachability and address part.
                Assert.StartsWith(description, test.Description);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Tcp_check_closes_its_connection()
        {
            // Port 0 picks any free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Assert.True(NetworkUtil.CheckTcpConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                using (var accepted = listener.AcceptSocket())
                {
                    accepted.ReceiveTimeout = 2000;
                    // Receive returns 0 only when the peer has closed the connection. The
                    // two-second timeout makes the test fail with an exception, rather than hang,
                    // if the socket stays open.
                    Assert.Equal(0, accepted.Receive(new byte[1]));
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
