using System.Collections.Generic;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.CSWrapperInterfaces
{
    /// <summary>
    /// Collects error entries reported through the callback handed to the CSharpWrapper.
    /// </summary>
    public interface ICSWrapperErrorLogger
    {
        /// <summary>
        /// This queue can be used to store the error messages returned by the CSharpWrapper.
        /// </summary>
        Queue<IFTLErrorLogEntry> ErrorQueue { get; }

        /// <summary>
        /// Callback function which can be passed to the CSharpWrapper to be called for each error message.
        /// </summary>
        void ErrorLoggingCallback(ErrorLog errorLog);
    }
}
