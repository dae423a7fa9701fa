/*
 * Pairs a program object with the plain program record the wrapper library takes. The record is
 * built once in the constructor by copying the name, variable source and statement source.
 */
using CSharpWrapperZalleviaTeachLanguage;

using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLValidation.Interface;

namespace Zallevia.Robotics.FTLValidation
{
    public class FTLProgramData : IFTLProgramData
    {
        public CSharpWrapperZalleviaTeachLanguage.program FtlProgramForDll { get; }
        public FTLProgramObject Program { get; }

        public FTLProgramData(FTLProgramObject program)
        {
            FtlProgramForDll = FtlProgramObjectToProgram(program);
            Program = program;
        }

        private program FtlProgramObjectToProgram(IFTLProgramObject ftlProgramObject)
        {
            // The null-conditional chain makes a null program or meta object yield null fields
            // instead of throwing.
            var name = ftlProgramObject?.MetaObject?.Name;
            var varSource = ftlProgramObject?.Variables;
            var stmtSource = ftlProgramObject?.Statements;

            return new program()
            {
                name = name,
                varSource = varSource,
                stmtSource = stmtSource
            };
        }
    }
}
