/*
 * Pairs an FTL program object with the wrapper library's program type.
 */
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.FTLValidation.Interface
{
    public interface IFTLProgramData
    {
        Zallevia.Robotics.FTLProgram.FTLProgramObject Program { get; }
        program FtlProgramForDll { get; }
    }
}
