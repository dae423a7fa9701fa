using System;

namespace Zallevia.Robotics.CSWrapperInterfaces
{
    /// <summary>
    /// Used to propagate the token marker for a ProgramEditor to the
    /// classes which depend on its method calls.
    /// </summary>
    public interface IFTLTokenMarker
    {
        /// <summary>
        /// Ties the token marker to the program editor it belongs to.
        /// </summary>
        Guid ParentProgramEditorGuid { get; set; }
        ICSWrapperErrorLogger ErrorLogger { get; set; }
    }
}
