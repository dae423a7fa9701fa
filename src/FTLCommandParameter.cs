namespace Zallevia.Robotics
{
    using System.Collections.Generic;

    /// <summary>
    /// This class encapsulates all information needed to provide autocompletion for all parameters of one FTL command.
    /// </summary>
    public class FTLCommandParameter : IFTLCommandParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FTLCommandParameter"/> class.
        /// </summary>
        /// <param name="parameterType">The type of the parameter.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="parameterDescription">The description of the parameter.</param>
        /// <param name="parameterExamples">Example values for the parameter.</param>
        public FTLCommandParameter(string parameterType, string parameterName, string parameterDescription, List<string> parameterExamples)
        {
            // The examples list is stored by reference. Later changes by the caller show up here.
            this.ParameterType = parameterType;
            this.ParameterName = parameterName;
            this.ParameterDescription = parameterDescription;
            this.ParameterExamples = parameterExamples;
        }

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Gets or sets the type of the parameter.
        /// </summary>
        public string ParameterType { get; set; }

        /// <summary>
        /// Gets or sets the description of the parameter.
        /// </summary>
        /// <value>
        /// The description of the parameter.
        /// </value>
        public string ParameterDescription { get; set; }

        /// <summary>
        /// Gets or sets the example values for the parameter.
        /// </summary>
        /// <value>
        /// The example values for the parameter.
        /// </value>
        public List<string> ParameterExamples { get; set; }

        /// <summary>
        /// Overrides ToString method.
        /// </summary>
        /// <returns>The concatenated type and the name of the parameter.</returns>
        public override string ToString()
        {
            // Empty only when both parts are empty. With one missing, the separator stays, for
            // example "REAL: " or ": pos".
            if (string.IsNullOrEmpty(this.ParameterType) && string.IsNullOrEmpty(this.ParameterName))
            {
                return string.Empty;
            }
            else
            {
                return this.ParameterType + ": " + this.ParameterName;
            }
        }
    }
}
