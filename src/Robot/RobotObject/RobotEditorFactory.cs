using System;
using System.Drawing;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.RobotObjectHandle;
namespace Zallevia.Robotics.Robot.RobotObject
{
    /// <summary>
    /// Factory registered by type guid that creates RobotEditor views. It accepts robot objects and
    /// robot object handles.
    /// </summary>
    [TypeGuid(RobotEditorFactory.ClassGuid)]
    public class RobotEditorFactory : IModelessEditorViewFactory
    {
        #region Constants

        /// <summary>
        /// The guid as a string.
        /// </summary>
        public const string ClassGuid = "{CCF6F86D-2FB8-4A45-8ECC-84655B1E4311}";
        #endregion

        #region IEditorViewFactory implementation

        /// <summary>
        ///     Gets the name of the editor.
        /// </summary>
        public string Name
        {
            get { return Resources.Resources.RobotEditorName; }
        }

        /// <summary>
        ///     Gets the descriptionof the editor.
        /// </summary>
        public string Description
        {
            get { return Resources.Resources.RobotEditorDescription; }
        }

        /// <summary>
        ///     Gets the small icon of this view-factory.
        /// </summary>
        public Icon SmallIcon
        {
            get { return new Icon(Resources.Resources.robot, new Size(16, 16)); }
        }

        /// <summary>
        ///     Gets the large icon of this view-factory.
        /// </summary>
        public Icon LargeIcon
        {
            get { return Resources.Resources.robot; }
        }

        /// <summary>
        ///     Gets a value indicating whether this editor accepts to edit an object with the given type, including embedded
        ///     objects.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="embeddedObjectTypes">The embedded order list object types.</param>
        /// <returns><c>true</c> if the given type is accepted; otherwise, <c>false</c>.</returns>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Handles are accepted because RobotEditor.SetObject redirects them to their linked
            // robot object.
            return typeof(IRobotObject).IsAssignableFrom(objectType) || typeof(IRobotObjectHandle).IsAssignableFrom(objectType);
        }

        /// <summary>
        ///     Creates a new <see cref="T:_3S.CoDeSys.Core.Views.IEditorView" />
        /// </summary>
        /// <returns>A new instance of the respective editor view</returns>
        public IEditorView Create()
        {
            // Tab pages are added here because the editor constructor does not create them, and
            // the editor cannot be used until they exist.
            var editor = new RobotEditor();
            editor.InitAndAddTabPages();
            return editor;
        }
        #endregion
    }
}
