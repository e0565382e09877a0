using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QUADARIO.SystemTest
{
    /// <summary>
    /// Base of every system test. Run calls GetValue, which collects data, sets RawValue and the run
    /// variables, then ProcessValue, which by default selects the registered result whose id equals
    /// RawValue.
    /// </summary>
    public class Test
    {
        private static readonly Regex VariablePattern = new Regex(@"%\(runPropertyURI='([^']*)'\)");

        private readonly List<TestResult> _testResults = new List<TestResult>();
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        protected string _title;
        protected string _groupId;
        protected string _testId;
        protected string _helpId;
        protected string _groupName;
        protected string _defaultDescription;
        protected string _defaultRecommendation;
        protected string _description;
        protected string _recommendation;
        protected string _resultID;
        protected TestStatus _status;
        protected string _rawValue;

        public string Title { get { return _title; } }

        public string GroupId { get { return _groupId; } }

        public bool IsHelpAvailable { get; set; }

        public string RawValue
        {
            get { return _rawValue; }
            set { _rawValue = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Recommendation { get { return _recommendation; } }

        public string ResultId { get { return _resultID; } }

        public TestStatus Status { get { return _status; } }

        /// <summary>
        /// Runs the test once. Texts left null fall back to the defaults as GetValue left them, and
        /// their placeholders are filled from the variables of this run. An exception ends in the
        /// Error status instead of reaching the caller.
        /// </summary>
        public void Run()
        {
            _variables.Clear();
            _resultID = null;
            _description = null;
            _recommendation = null;
            try
            {
                GetValue();
                ProcessValue();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error in {0}.Run(), message = [{1}]", GetType().Name, ex));
                _resultID = "exception";
                _status = TestStatus.Error;
                _description = ex.Message;
            }
            _description = Expand(_description ?? _defaultDescription);
            _recommendation = Expand(_recommendation ?? _defaultRecommendation);
        }

        protected virtual void GetValue()
        {
        }

        protected virtual void ProcessValue()
        {
            var result = _testResults.Find(r => r.TestResultId == RawValue);
            if (result == null)
            {
                _resultID = RawValue;
                _status = TestStatus.Error;
                _description = "No result is defined for the value \"" + RawValue + "\".";
                return;
            }
            SelectTestResult(result);
        }

        /// <summary>
        /// Registers a result; one with the same id replaces the earlier one, so tests that register
        /// on every run keep one entry per id.
        /// </summary>
        protected void AddTestResult(TestResult result)
        {
            _testResults.RemoveAll(r => r.TestResultId == result.TestResultId);
            _testResults.Add(result);
        }

        protected void SelectTestResult(TestResult result)
        {
            _resultID = result.TestResultId;
            _status = result.Status;
            _description = result.Description;
            _recommendation = result.Recommendation;
        }

        protected void SetVariable(string name, string value)
        {
            _variables[name] = value;
        }

        // A placeholder whose variable was not set in this run stays as it is.
        private string Expand(string text)
        {
            if (text == null)
                return null;
            return VariablePattern.Replace(text, m =>
            {
                string value;
                return _variables.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
            });
        }
    }
}
