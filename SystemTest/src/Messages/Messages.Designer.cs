namespace QUADARIO.SystemTest.Messages
{
    /// <summary>
    /// The user-facing texts, read from Messages.resx.
    /// </summary>
    public static class Messages
    {
        private static readonly global::System.Resources.ResourceManager ResourceManager =
            new global::System.Resources.ResourceManager("QUADARIO.SystemTest.Messages.Messages", typeof(Messages).Assembly);

        public static string TESTMSG_DC_TITLE_GROUP_DALRINIX { get { return ResourceManager.GetString("TESTMSG_DC_TITLE_GROUP_DALRINIX"); } }
        public static string TESTMSG_DC_TITLE_TEST_1160 { get { return ResourceManager.GetString("TESTMSG_DC_TITLE_TEST_1160"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TR_1160_1 { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TR_1160_1"); } }
        public static string TESTMSG_DC_TITLE_TEST_1162 { get { return ResourceManager.GetString("TESTMSG_DC_TITLE_TEST_1162"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TR_1162_0 { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TR_1162_0"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TR_1162_1 { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TR_1162_1"); } }
        public static string TESTMSG_DC_TITLE_TEST_1163 { get { return ResourceManager.GetString("TESTMSG_DC_TITLE_TEST_1163"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TR_1163_0 { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TR_1163_0"); } }
        public static string TESTMSG_DC_TITLE_TEST_1164 { get { return ResourceManager.GetString("TESTMSG_DC_TITLE_TEST_1164"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TR_1164_0 { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TR_1164_0"); } }
        public static string TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA { get { return ResourceManager.GetString("TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA"); } }
        public static string PleaseEnableWMIService { get { return ResourceManager.GetString("PleaseEnableWMIService"); } }
        public static string TESTMSG_DEFAULT_DESCRIPTION_DALRINIX_PHYSICAL_MEMORY { get { return ResourceManager.GetString("TESTMSG_DEFAULT_DESCRIPTION_DALRINIX_PHYSICAL_MEMORY"); } }
        public static string TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_NOT_ENOUGH_MEMORY { get { return ResourceManager.GetString("TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_NOT_ENOUGH_MEMORY"); } }
        public static string TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_OK { get { return ResourceManager.GetString("TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_OK"); } }
        public static string TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_NOT_FOUND { get { return ResourceManager.GetString("TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_NOT_FOUND"); } }
        public static string DALRINIX_INTERNET_DOWNLOAD_BANDWIDTH_DESC { get { return ResourceManager.GetString("DALRINIX_INTERNET_DOWNLOAD_BANDWIDTH_DESC"); } }
        public static string DALRINIX_INTERNET_UPLOAD_BANDWIDTH_DESC { get { return ResourceManager.GetString("DALRINIX_INTERNET_UPLOAD_BANDWIDTH_DESC"); } }
        public static string DALRINIX_INTERNET_AVG_LATENCY_DESC { get { return ResourceManager.GetString("DALRINIX_INTERNET_AVG_LATENCY_DESC"); } }
        public static string DALRINIX_PRIVATE_DOWNLOAD_BANDWIDTH_DESC { get { return ResourceManager.GetString("DALRINIX_PRIVATE_DOWNLOAD_BANDWIDTH_DESC"); } }
        public static string DALRINIX_PRIVATE_UPLOAD_BANDWIDTH_DESC { get { return ResourceManager.GetString("DALRINIX_PRIVATE_UPLOAD_BANDWIDTH_DESC"); } }
        public static string DALRINIX_PRIVATE_AVG_LATENCY_DESC { get { return ResourceManager.GetString("DALRINIX_PRIVATE_AVG_LATENCY_DESC"); } }
    }
}
