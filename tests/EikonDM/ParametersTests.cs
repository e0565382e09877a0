/*
 * Tests for command-line parsing and the update decision built on it. They cover how switches are
 * split and quoted, how the _sso switch is normalised, and when the library helper reports that an
 * update is needed.
 */
using EikonDM.Update;
using EikonDM.Utilities;
using Xunit;

namespace Tests.EikonDM
{
    public class ParametersTests
    {
        [Fact]
        public void ParsesSwitchesKeepingQuotesAndDroppingTheProgramPath()
        {
            // The quoted program path is dropped. The double space yields no empty entry. Quotes
            // around a value stay both in CommandList and in GetValue.
            var parameters = new Parameters("\"C:\\Eikon\\EikonDM.exe\" _execute=INSTALL  _envVarFilePath=\"C:\\My Files\\v.xml\" _sso=0");

            Assert.Equal(new[] { "_execute=INSTALL", "_envVarFilePath=\"C:\\My Files\\v.xml\"", "_sso=0" }, parameters.CommandList);
            Assert.Equal("\"C:\\My Files\\v.xml\"", parameters.GetValue("_envVarFilePath"));
            Assert.True(parameters.Contains("_execute", "INSTALL"));
        }

        /// <summary>
        /// An _sso other than 0 or 1 becomes 1, and a missing one is added as 1. Either way the
        /// normalised switch ends up last in CommandList.
        /// </summary>
        [Theory]
        [InlineData("_sso=0", "0")]
        [InlineData("_sso=2", "1")]
        [InlineData("_silentMode=1", "1")]
        public void SsoIsForcedOnUnlessZeroOrOne(string sso, string expected)
        {
            var parameters = new Parameters("EikonDM.exe " + sso);

            Assert.Equal(expected, parameters.GetValue("_sso"));
            Assert.Equal("_sso=" + expected, parameters.CommandList[parameters.CommandList.Count - 1]);
        }

        /// <summary>
        /// NeedUpdate is true only with _silentMode=1, an _sso of 1 (given or defaulted) and an
        /// _execute of exactly CHECKUPDATE.
        /// </summary>
        [Theory]
        [InlineData("_silentMode=1 _sso=1 _execute=CHECKUPDATE", true)]
        [InlineData("_silentMode=1 _execute=CHECKUPDATE", true)]
        [InlineData("_silentMode=0 _sso=1 _execute=CHECKUPDATE", false)]
        [InlineData("_silentMode=1 _sso=0 _execute=CHECKUPDATE", false)]
        [InlineData("_silentMode=1 _sso=1 _execute=CHECKUPDATEMANUAL", false)]
        public void UpdateIsNeededOnlyForASilentSsoCheckUpdate(string switches, bool expected)
        {
            Assert.Equal(expected, new EikonLibraryHelper(new Parameters("EikonDM.exe " + switches)).NeedUpdate);
        }
    }
}
