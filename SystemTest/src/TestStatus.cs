namespace QUADARIO.SystemTest
{
    /// <summary>
    /// Test outcomes. The upper-case names are the ones some test definitions use for the same
    /// meaning as their mixed-case neighbours.
    /// </summary>
    public enum TestStatus
    {
        Success,
        PASS,
        Inform,
        INFORMATION,
        Skip,
        Warning,
        Failed,
        Failure,
        FAIL,
        Error
    }
}
