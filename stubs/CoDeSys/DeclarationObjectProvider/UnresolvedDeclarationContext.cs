// Stand-in for CODESYS: the kind of declaration a declaration editor edits, for declarations that no POU resolves.
namespace _3S.CoDeSys.DeclarationObjectProvider
{
    public enum UnresolvedDeclarationContext
    {
        None,
        /// <summary>A global variable list.</summary>
        GCL
    }
}
