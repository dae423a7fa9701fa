using System.Collections.Generic;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Finds the type names declared in an FTL types text.
    /// </summary>
    public interface IFTLTypesParser
    {
        IEnumerable<string> GetParsedFTLTypes(string typesText);
    }
}
