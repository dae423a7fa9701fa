/*
 * Copies each error record passed to ErrorLoggingCallback into an FTLErrorLogEntry and appends it
 * to ErrorQueue, oldest first, for other code to dequeue. The queue is created in the constructor
 * and is the class's only state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.FTLValidation;

namespace Zallevia.Robotics.Helper
{
    public class ErrorLogger : ICSWrapperErrorLogger
    {
        public Queue<IFTLErrorLogEntry> ErrorQueue { get; private set; }

        public ErrorLogger()
        {
            ErrorQueue = new Queue<IFTLErrorLogEntry>();
        }

        /// <summary>
        /// These two attributes let the catch block below also receive process-corrupting
        /// exceptions, such as access violations, which .NET Framework otherwise does not pass to
        /// managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void ErrorLoggingCallback(CSharpWrapperZalleviaTeachLanguage.ErrorLog errorLog)
        {
            try
            {
                ErrorQueue?.Enqueue(new FTLErrorLogEntry()
                {
                    Code = errorLog.code,
                    ErrorString = errorLog.error_string,
                    Filename = errorLog.filename,
                    Filetype = errorLog.filetype,
                    Line = errorLog.line,
                    Column = errorLog.column,
                    AdditionalDebugInfo = errorLog.additionalDebugInfos,
                });
            }
            catch (Exception e)
            {
                throw new Exception("Error in the ErrorLogger: Could not enqueue an FTLErrorLogEntry\n" + e.Message);
            }
        }
    }
}
