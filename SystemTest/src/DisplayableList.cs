using System.Collections.Generic;

namespace QUADARIO.SystemTest
{
    /// <summary>
    /// The tests in the order the groups add them, which is the order they run and are shown in.
    /// </summary>
    public class DisplayableList : List<Test>
    {
    }
}
