using System.Collections.Generic;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Finds the variable names declared in an FTL variables text.
    /// </summary>
    public interface IFTLTokenParser
    {
        IEnumerable<string> GetParsedVariables(string variablesText);
    }
}
