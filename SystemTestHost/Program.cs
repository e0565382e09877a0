using System;
using QUADARIO.SystemTest;
using QUADARIO.SystemTest.DALRINIX;

namespace SystemTestHost
{
    /// <summary>
    /// Short host example: builds the DALRINIX tests, runs them in order and prints each one's
    /// title, status and description. The optional argument is the home data centre (APAC, EMEA
    /// or AMER).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            SystemTestProxy.Instance.DataCenter = args.Length > 0 ? args[0] : "EMEA";
            SystemTestProxy.Instance.DalrinixNetworkProxyIp = null;
            SystemTestProxy.Instance.DalrinixNetworkProxyPort = null;

            var list = new DisplayableList();
            new DalrinixTest(list, true, true, true);
            foreach (var test in list)
            {
                test.Run();
                Console.WriteLine("{0}[{1}] {2}", test.Title, test.Status, test.Description);
            }
        }
    }
}
