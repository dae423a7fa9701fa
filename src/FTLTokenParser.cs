using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Lists declared variable names, taken as the text before the first colon on each line.
    /// </summary>
    public class FTLTokenParser : IFTLTokenParser
    {
        #region   IFTLTokenParser
        /// <summary>
        /// Parses a variable file and returns the variable names.
        /// </summary>
        /// <param name="variablesText">variables File passed as string</param>
        /// <returns>string IEnumerable with found variable names.</returns>
        public IEnumerable<string> GetParsedVariables(string variablesText)
        {
            List<string> result = new List<string>();
            // check for correct variables text
            if (variablesText == null)
            {
                return result;
            }
            // analyze the variable text
            foreach (var variableLine in variablesText.Replace("\t", "").Replace(" ", "").Trim().Split('\n'))
            {
                int index = variableLine.IndexOf(':');
                // A colon at position 0 means an empty name, so it is ignored.
                if (index >= 1 && !variableLine.StartsWith("//"))
                {
                    result.Add(variableLine.Substring(0, index));
                }
            }

            return result;
        }
        #endregion
    }
}
