namespace QUADARIO.SystemTest.DALRINIX.Util
{
    /// <summary>
    /// Only Https and Tcp are assigned by DalrinixNetworkTest.
    /// </summary>
    public enum CheckConnectionType
    {
        Http,
        Https,
        Tcp
    }

}
