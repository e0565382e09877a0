namespace QUADARIO.EikonUpdater
{
    /// <summary>
    /// The life cycle of one Download: NotStarted after Init, Working once started, then one of
    /// Cancelled, Completed or Error.
    /// </summary>
    public enum DownloadState
    {
        NotStarted,
        Working,
        Cancelled,
        Completed,
        Error
    }
}
