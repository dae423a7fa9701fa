/*
 * Asynchronously validates the object with the given Guid and returns a list of results; a
 * showErrorMessages flag and a cancellation token are passed in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zallevia.Robotics.FTLValidation.Interface
{
    public interface IFTLValidator
    {
        Task<List<IFTLValidationResult>> ValidateAsync(Guid selectedObjectGuid, bool showErrorMessages,
            CancellationToken ct);
    }
}
