/*
 * Registers the modeless editor that CODESYS opens for FTL program objects, taking its name,
 * description and icons from the resources.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Views;

namespace Zallevia.Robotics.FTLProgram
{
    [TypeGuid("{5C0E8B43-7F2A-4D1B-9E36-A1D24F7C8B90}")]
    public class FTLProgramEditorFactory : IModelessEditorViewFactory
    {
        public string Name => Resources.Resources.FTLProgramEditorName;
        public string Description => Resources.Resources.FTLProgramEditorDescription;
        public Icon SmallIcon => Resources.Resources.ftl_program;
        public Icon LargeIcon => Resources.Resources.ftl_program32;

        /// <summary>
        /// Accepts any object type that implements IFTLProgramObject; the embedded object types
        /// play no part in the decision.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) =>
            typeof(IFTLProgramObject).IsAssignableFrom(objectType);

        public IEditorView Create() => new FTLProgramEditor();
    }
}
