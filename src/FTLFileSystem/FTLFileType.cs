/*
 * Kinds of FTL file, with Unknown as the zero default value.
 */
namespace Zallevia.Robotics.FTLFileSystem
{
    public enum FTLFileType
    {
        Unknown = 0,
        RobotVariables = 1,
        ProjectVariables = 2,
        ProgramVariables = 3,
        ProgramCode = 4
    }
}
