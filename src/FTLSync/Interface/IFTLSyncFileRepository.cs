/*
 * Contract for collecting a project's FTL sync data, selected by project handle, either as FTL
 * projects or as single files, and for refreshing an item's content by id. The gather overloads
 * are async and cancellable, and each takes an includeContent flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.Robot.RobotObjectHandle;

namespace Zallevia.Robotics.FTLSync.Interface
{
    public interface IFTLSyncFileRepository
    {
        void SetProject(int projectHandle);
        void ClearCache();
        IReadOnlyList<FTLFileSystem.FTLProject> GetFtlProjects();
        /// <summary>
        /// Return types differ by input: the whole project or a robot handle gives a list of
        /// projects, a robot variables object gives one FTLFile, and a project, project-variables
        /// or program object gives one FTLProject.
        /// </summary>
        Task<IReadOnlyList<FTLFileSystem.FTLProject>> GatherFtlSyncDataAsync(bool includeContent, CancellationToken ct = default);
        Task<FTLFile> GatherFtlSyncDataAsync(IRobotVariablesObject robotVariablesObject, bool includeContent, CancellationToken ct = default);
        Task<IReadOnlyList<FTLFileSystem.FTLProject>> GatherFtlSyncDataAsync(IRobotObjectHandle robotObjectHandle, bool includeContent, CancellationToken ct = default);
        Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProjectObject projectObject, bool includeContent, CancellationToken ct = default);
        Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProjectVariablesObject projectVariablesObject, bool includeContent, CancellationToken ct = default);
        Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProgramObject programObject, bool includeContent, CancellationToken ct = default);
        /// <summary>
        /// Each update takes the item's Guid and returns a bool result.
        /// </summary>
        Task<bool> UpdateFtlProjectContentAsync(Guid ftlProjectId, CancellationToken ct = default);
        Task<bool> UpdateFtlProjectVariablesContentAsync(Guid ftlProjectVariablesId, CancellationToken ct = default);
        Task<bool> UpdateFtlProgramContentAsync(Guid ftlProgramId, CancellationToken ct = default);
        Task<bool> UpdateRobotVariablesContentAsync(Guid robotVariablesId, CancellationToken ct = default);
    }
}
