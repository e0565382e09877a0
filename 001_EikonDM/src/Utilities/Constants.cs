/*
 * Defines the parameter keys and values that are matched against the parsed command line. Keys
 * start with an underscore, the execute values are upper case, and switches use 1 and 0.
 * Parameters matches them case-sensitively.
 */
namespace EikonDM.Utilities
{
    public static class ParameterKey
    {
        public const string SSO = "_sso";
        public const string SilentMode = "_silentMode";
        public const string Execute = "_execute";
        public const string EnvVarFilePath = "_envVarFilePath";
    }

    public static class ParameterValue
    {
        public const string CheckUpdate = "CHECKUPDATE";
        public const string CheckUpdateManual = "CHECKUPDATEMANUAL";
        public const string Uninstall = "UNINSTALL";

        public const string Enable = "1";
        public const string Disable = "0";
    }
}
