namespace QUADARIO.SystemTest
{
    /// <summary>
    /// One possible outcome of a test. A null description or recommendation falls back to the
    /// test's defaults when the result is shown.
    /// </summary>
    public class TestResult
    {
        public string TestResultId { get; private set; }
        public string ResultTitle { get; private set; }
        public TestStatus Status { get; private set; }
        public string Description { get; private set; }
        public string Recommendation { get; private set; }

        public TestResult(string testResultId, string resultTitle, TestStatus status)
            : this(testResultId, resultTitle, status, null, null)
        {
        }

        public TestResult(string testResultId, string resultTitle, TestStatus status, string description, string recommendation)
        {
            TestResultId = testResultId;
            ResultTitle = resultTitle;
            Status = status;
            Description = description;
            Recommendation = recommendation;
        }
    }
}
