/*
 * Holds the name parts for generated global variable lists; each suffix is built from the base
 * strings above it.
 */
namespace Zallevia.Robotics.Robot
{
    /// <summary>
    /// Naming constants used for generated language model objects.
    /// </summary>
    internal static class LangModelNamingConstants
    {
        internal static readonly string Gvl = "GVL";
        internal static readonly string VarInfo = "VarInfo";
        internal static readonly string GvlSuffix = "_" + Gvl;
        /// <summary>
        /// Evaluates to "_VarInfo_GVL". Static initializers run in text order, so this must stay
        /// below GvlSuffix or it would read a null suffix.
        /// </summary>
        internal static readonly string VarInfoGvlSuffix = "_" + VarInfo + GvlSuffix;
        internal static readonly string ErrorGvlSuffix = "_ERROR" + GvlSuffix;
        internal static readonly string WarningGvlSuffix = "_WARNING" + GvlSuffix;
        internal static readonly string VarInfo_VariablesArrayVarName = "Variables";
        internal static readonly string VarInfo_VariablesCountVarName = "VariablesCount";
    }
}
