namespace QUADARIO.SystemTest.Core
{
    /// <summary>
    /// A test that gives its own text for the clipboard instead of the default one.
    /// </summary>
    public interface ICustomizableClipboardTestCase
    {
        string GetClipboard();
    }
}
