/*
 * Prerequisite test that reads the user's default UI language id from Kernel32 and records a
 * readable name for it as the description. It then sets RawValue to one of two keys, which
 * CreateResultsList (run from the constructor) maps to PASS or FAIL. Support depends only on
 * whether the numeric id is a member of DalrinixSupportedLanguageId.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using QUADARIO.SystemTest.DALRINIX.Tests.TestGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteSoftware
{
    /// <summary>
    /// Passes only when the Windows user default UI language id is a member of
    /// DalrinixSupportedLanguageId.
    /// </summary>
    public class UserPreferredLanguage : Test
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetUserDefaultUILanguage();

        public UserPreferredLanguage()
        {

            _title = "Default User Language: ";
            _groupId = DalrinixPrerequisiteSoftwareTestGroup.GroupId;
            _testId = "Dalrinix.OS.UserLanguage";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = "Supported Languages: English, French, German, Japanese, Simplified Chinese and Traditional Chinese.";
            _groupName = DalrinixPrerequisiteSoftwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
            CreateResultsList();
        }

        protected override void GetValue()
        {
            // Zero is not a member of DalrinixSupportedLanguageId, so if the Kernel32 call throws,
            // the result is FAIL.
            ushort localeId = 0;
            try
            {
                localeId = GetUserDefaultUILanguage();
                _defaultDescription = ConvertFromLanguageId(localeId);
            }
            catch (Exception)
            {
                // A name lookup that throws for the id (e.g. a neutral one) leaves the support
                // check to decide; without an id the language is not supported.
            }
            // These strings are the keys registered in CreateResultsList, where the first maps to
            // PASS and the second to FAIL.
            RawValue = IsLocaleSupportedByDalrinix(localeId) ? "UILanguageSupported" : "UILanguageNotSupported";
     }

        /// <summary>
        /// Builds text of the form "language, region (id)". For a specific culture the language
        /// part is its parent culture's English name; a neutral culture uses its own English name.
        /// RegionInfo throws for neutral ids.
        /// </summary>
        public string ConvertFromLanguageId(int lcid)
        {
            var language = CultureInfo.GetCultureInfo(lcid);
            var region = new RegionInfo(lcid);
            return String.Format("{0}, {1} ({2})", language.IsNeutralCulture ? language.EnglishName : language.Parent.EnglishName, region.DisplayName, lcid);

        }

        /// <summary>
        /// This is an exact-value membership test: an id counts as supported only if the enum
        /// declares that number, so a regional variant that is not listed fails even when its
        /// language is. The argument is a ushort to match the enum's underlying type, which
        /// Enum.IsDefined requires.
        /// </summary>
        private static bool IsLocaleSupportedByDalrinix(ushort localeId)
        {
            try
            {
                if (Enum.IsDefined(typeof(DalrinixSupportedLanguageId), localeId))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                //unexpected or unrecognised locale  - it should be fine and means that the locale is not within the set of supported languages
            }
            return false;
        }

        void CreateResultsList()
        {
            AddTestResult(new TestResult("UILanguageSupported", "DALRINIX.UserPrefereLanguage.UserLanguageSupported", TestStatus.PASS));  
            AddTestResult(new TestResult("UILanguageNotSupported", "DALRINIX.UserPrefereLanguage.UserLanguageNotSupported", TestStatus.FAIL));   
        }

    }

    /// <summary>
    /// Supported languages are listed one id per region, so supporting another region means adding
    /// its id here.
    /// </summary>
    internal enum DalrinixSupportedLanguageId : ushort
    {
        EnglishAu = 0xc09,
        EnglishBz = 0x2809,
        EnglishCa = 0x1009,
        EnglishCaribbean = 0x2409,
        EnglishIn = 0x4009,
        EnglishIe = 0x1809,
        EnglishJm = 0x2009,
        EnglishMy = 0x4409,
        EnglishNz = 0x1409,
        EnglishPh = 0x3409,
        EnglishSg = 0x4809,
        EnglishZa = 0x1c09,
        EnglishTt = 0x2c09,
        EnglishGb = 0x0809,
        EnglishUs = 0x0409,
        EnglishZw = 0x3009,

        FrenchBe = 0x080c,
        FrenchCa = 0x0c0c,
        FrenchFr = 0x040c,
        FrenchLu = 0x140c,
        FrenchMc = 0x180c,
        FrenchCh = 0x100c,
        GermanAt = 0x0c07,
        GermanDe = 0x0407,
        GermanLi = 0x1407,
        GermanLu = 0x1007,
        GermanCh = 0x0807,
        JapaneseJp = 0x0411,
        ChineseSimplified = 0x0004,
        ChineseCn = 0x0804,
        ChineseTraditional = 0x7c04,
        ChineseTw = 0x0404,
        ChineseHk = 0x0c04,
        ChineseMo = 0x1404,
        ChineseSg = 0x1004
    }


}
