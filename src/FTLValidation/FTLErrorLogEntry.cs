/*
 * Holds one error-log record as settable properties: code, message, file name and file type, line,
 * column and an optional list of extra debug information. The record is exposed through
 * IFTLErrorLogEntry.
 */
using Zallevia.Robotics.CSWrapperInterfaces;

using CSharpWrapperZalleviaTeachLanguage;

using System.Collections.Generic;

namespace Zallevia.Robotics.FTLValidation
{

    public class FTLErrorLogEntry : IFTLErrorLogEntry
    {
        public int Code { get; set; }
        public string ErrorString { get; set; }
        public string Filename { get; set; }
        public filetype Filetype { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public List<AdditionalDebugInfo> AdditionalDebugInfo { get; set; }
    }
}
