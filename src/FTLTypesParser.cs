using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Lists FUNCTION and CLASS type names from a types file, one declaration per line; comment
    /// lines are skipped.
    /// </summary>
    public class FTLTypesParser : IFTLTypesParser
    {
        #region   IFTLTypesParser
        /// <summary>
        /// Parses a types file and returns the function and class type names.
        /// </summary>
        /// <param name="typesText">types File passed as string</param>
        /// <returns>string IEnumerable with found type names.</returns>
        public IEnumerable<string> GetParsedFTLTypes(string typesText)
        {
            List<string> result = new List<string>();
            // check for correct types text
            if (typesText == null)
            {
                return result;
            }
            // analyze the types text
            foreach (var typesLine in typesText.Replace("\r", "").Split('\n'))
            {
                // Only lines starting exactly with // are skipped; indented comments are still
                // examined.
                if (!typesLine.StartsWith("//"))
                {
                    // function type
                    if (typesLine.StartsWith("FUNCTION", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // typeline contains function and name
                        var types = typesLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (types.Length >= 2)
                        {
                            string typeName = types[1];
                            // For "FUNCTION EXTERN Foo" the name is Foo; "FUNCTION EXTERN" alone
                            // adds EXTERN itself as the name.
                            if (typeName.Equals("EXTERN", StringComparison.InvariantCultureIgnoreCase) && types.Length >= 3)
                            {
                                // type type EXTERN Name should be added 3. item
                                result.Add(types[2].Equals("DO", StringComparison.InvariantCultureIgnoreCase) && types.Length >= 4 ? types[3] : types[2]);
                            }
                            else
                            {
                                // type type Name should be added 2. item
                                result.Add(typeName);
                            }
                        }
                    }
                    // classtype type
                    if (typesLine.StartsWith("CLASS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // typeline contains class and name
                        var types = typesLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Same rule as for functions: "CLASS EXTERN Bar" yields Bar, "CLASS Bar"
                        // yields Bar.
                        if (types.Length >= 2)
                        {
                            string typeName = types[1];
                            if (typeName.Equals("EXTERN", StringComparison.InvariantCultureIgnoreCase) && types.Length >= 3)
                            {
                                // type type EXTERN Name should be added 3. item
                                result.Add(types[2]);
                            }
                            else
                            {
                                // type type Name should be added 2. item
                                result.Add(typeName);
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
