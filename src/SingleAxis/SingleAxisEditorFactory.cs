namespace Zallevia.Robotics.SingleAxis
{
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using System;
    using System.Drawing;

    /// <summary>
    /// Factory object used to create instances of <see cref="SingleAxisEditor"/>.
    /// </summary>
    [TypeGuid(ClassGuid)]
    public class SingleAxisEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// Class GUID
        /// </summary>
        public const string ClassGuid = "{5ECA88EC-20E4-4221-B9E7-456C5098C6A9}";

        /// <summary>
        /// Name of the editor.
        /// </summary>
        public string Name => Resources.Resources.SingleAxisEditorName;
        /// <summary>
        /// Description of the editor.
        /// </summary>
        public string Description => Resources.Resources.SingleAxisEditorDescription;

        /// <summary>
        /// Small icon of the editor.
        /// </summary>
        public Icon SmallIcon => Resources.Resources.singleaxis;

        /// <summary>
        /// Big icon of the editor.
        /// </summary>
        public Icon LargeIcon => Resources.Resources.singleaxis32;

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Only the main object type is checked; embedded object types do not affect
            // acceptance, and derived types of ISingleAxisObject are accepted too.
            return typeof(ISingleAxisObject).IsAssignableFrom(objectType);
        }
        /// <summary>
        /// Initializes editor.
        /// </summary>
        /// <returns>Created editor instance.</returns>
        public IEditorView Create()
        {
            // Each call gives a new editor with no object; the host must call SetObject before it
            // can read or modify anything.
            return new SingleAxisEditor();
        }
    }
}
