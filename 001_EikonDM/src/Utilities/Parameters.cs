/*
 * Parses one raw command line into a token list and a key-value dictionary. Tokens are split on
 * spaces outside double quotes, and a leading token that names the program is dropped. Each token
 * containing an equals sign becomes a key and a value. Unless _sso is given as 1 or 0, _sso=1 is
 * appended to both the list and the dictionary, so consumers of CommandList such as RDMC receive
 * it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EikonDM.Interfaces;

namespace EikonDM.Utilities
{
    /// <summary>
    /// Manages incoming parameters.
    /// </summary>
    internal class Parameters : IParameters
    {
        /// <summary>
        /// Matched case-insensitively anywhere in the first token to recognize the executable path.
        /// </summary>
        private const string ProgramName = "EikonDM";

        private readonly Dictionary<string, string> _parametersDict = new Dictionary<string, string>();

        private readonly List<string> _commandList;

        /// <summary>
        /// Placeholder put in place of each splitting run of spaces, then split on.
        /// </summary>
        private const string Separator = ";EDM;";
        /// <summary>
        /// Matches a run of spaces only when an even number of double quotes follows it, that is,
        /// when the run lies outside any quoted section.
        /// </summary>
        private const string SearchPattern = "[ ]+(?=([^\"]*\"[^\"]*\")*[^\"]*$)";

        public List<string> CommandList => _commandList;

        /// <summary>
        /// Parameters constructor
        /// Parses the parameters.
        /// </summary>
        /// <param name="commandLine">Command Line</param>
        public Parameters(string commandLine)
        {
            // Example: EikonDM.exe _execute=CHECKUPDATE _x="a b" gives three tokens, with the
            // quotes kept. Empty entries from leading or trailing spaces are dropped. A null
            // commandLine throws from Regex.Replace.
            _commandList = Regex.Replace(commandLine, SearchPattern, Separator, RegexOptions.Compiled)
                .Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // With zero or one token nothing is parsed: the dictionary stays empty and no _sso
            // default is added.
            if (_commandList.Count <= 1)
            {
                return;
            }

            // remove Application Path from commandList
            if (_commandList.First().IndexOf(ProgramName, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A first token that lacks the program name stays in the list and is parsed like
                // any other token.
                _commandList.RemoveAt(0);
            }

            if (_parametersDict == null)
            {
                _parametersDict = new Dictionary<string, string>();
            }

            // Each token splits at its first equals sign only, so a=b=c gives key a and value b=c.
            // Tokens without an equals sign are skipped, and a repeated key keeps its last value.
            foreach (var items in _commandList
                .Select(command => command.Split(new[] { @"=" }, 2, StringSplitOptions.None)).Where(param => param.Length == 2))
            {
                if (_parametersDict.ContainsKey(items[0]))
                {
                    _parametersDict[items[0]] = items[1];
                }
                else
                {
                    _parametersDict.Add(items[0], items[1]);
                }
            }

            // An explicit _sso=1 or _sso=0 is left as it is. An absent key or any other value is
            // set to 1.
            if (Contains(ParameterKey.SSO, ParameterValue.Enable) || Contains(ParameterKey.SSO, ParameterValue.Disable))
            {
                return;
            }
            // Added to CommandList as well, so the default travels with the arguments that are
            // passed on.
            _commandList.Add(ParameterKey.SSO + "=" + ParameterValue.Enable);

            if (!_parametersDict.ContainsKey(ParameterKey.SSO))
            {
                _parametersDict.Add(ParameterKey.SSO, ParameterValue.Enable);
            }
            else
            {
                _parametersDict[ParameterKey.SSO] = ParameterValue.Enable;
            }
        }

        /// <summary>
        /// Returns Bool value if parameter key and value exists.
        /// </summary>
        /// <param name="inputKey">Parameter Key</param>
        /// <param name="value">Parameter Value</param>
        /// <returns>Bool</returns>
        public bool Contains(string inputKey, string value)
        {
            if (string.IsNullOrEmpty(inputKey) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Ordinal, case-sensitive comparison on both key and value; a null or empty argument
            // gives false.
            return _parametersDict.ContainsKey(inputKey) && _parametersDict[inputKey].Equals(value);
        }

        /// <summary>
        /// Returns the value for the input parameter
        /// </summary>
        /// <param name="inputKey">Parameter Key</param>
        /// <returns>string</returns>
        public string GetValue(string inputKey)
        {
            if (string.IsNullOrEmpty(inputKey))
            {
                return string.Empty;
            }

            // A missing key and a null or empty key both give an empty string, so an empty value
            // cannot be told apart from an absent one.
            return !_parametersDict.ContainsKey(inputKey) ? string.Empty : _parametersDict[inputKey];
        }
    }
}
