/*
 * Declares access to the parsed command tokens and to key-value lookups by key.
 */
using System.Collections.Generic;

namespace EikonDM.Interfaces
{
    public interface IParameters
    {
        List<string> CommandList { get; }

        bool Contains(string inputKey, string value);
        string GetValue(string inputKey);
    }
}
