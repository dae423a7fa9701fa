/*
 * Async, cancellable write and delete operations on FTL projects, variable files and programs
 * within the project given by handle, each returning a bool result.
 */
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;

namespace Zallevia.Robotics.FTLSync.Interface
{
    public interface IFTLSyncService
    {
        Task<bool> DeleteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, CancellationToken ct = default);

        Task<bool> DeleteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default);

        Task<bool> DeleteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default);

        /// <summary>
        /// The only operation with includeChildren, a flag passed alongside the project to write.
        /// </summary>
        Task<bool> WriteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, bool includeChildren,
            CancellationToken ct = default);

        Task<bool> WriteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default);

        Task<bool> WriteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default);
    }
}
