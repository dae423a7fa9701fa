/*
 * Describes one error record from the C# wrapper: its code, message text, source file and file
 * type, line, column and additional debug information.
 */
using System.Collections.Generic;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.CSWrapperInterfaces
{
    public interface IFTLErrorLogEntry
    {
        List<AdditionalDebugInfo> AdditionalDebugInfo { get; set; }
        int Code { get; set; }
        int Column { get; set; }
        string ErrorString { get; set; }
        string Filename { get; set; }
        int Line { get; set; }
        filetype Filetype { get; set; }
    }
}
