using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using _3S.CoDeSys;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.MessageService;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.RobotObjectHandle
{
    /// <summary>
    /// Robot Editor Factory
    /// </summary>
    [TypeGuid(ClassGuid)]
    public class RobotObjectHandleEditorFactory : IRobotObjectHandleEditorFactory, IModelessEditorViewFactory
    {
        /// <summary>
        /// The class guid.
        /// </summary>
        public const string ClassGuid = "{6C450257-44E3-48B6-8ED1-1343705B48C3}";

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public string Name { get { return Resources.Resources.RobotEditorName + "_Handle"; } }

        /// <summary>
        /// Gets the description of the view.
        /// </summary>
        /// <value>The description of the view.</value>
        public string Description { get { return Resources.Resources.RobotEditorDescription; } }

        /// <summary>
        /// Gets the small icon of the view.
        /// </summary>
        /// <value>The small icon.</value>
        public Icon SmallIcon
        {
            // A new Icon is made on each call, at 16 by 16 pixels.
            get { return new Icon(Resources.Resources.robot, new System.Drawing.Size(16, 16)); }
        }

        /// <summary>
        /// Gets the large icon of the view.
        /// </summary>
        /// <value>The large icon.</value>
        public Icon LargeIcon
        {
            // There is no separate large icon; the small one is reused.
            get { return SmallIcon; }
        }

        /// <summary>
        /// Determines whether the specified type of platform object is accepted as a contained object by objects
        /// created by this factory.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="embeddedObjectTypes">The embedded object types.</param>
        /// <returns>true, if the specified object type is accepted, otherwise false.
        /// </returns>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Embedded object types are ignored; only the object type decides.
            return typeof(IRobotObjectHandle).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Creates an instance of the editor view.
        /// </summary>
        /// <returns>An instance of the editor view.</returns>
        public IEditorView Create()
        {
            var view = new RobotEditor();
            // Tab pages are added before the view is returned, so callers get a view that is ready
            // to use.
            view.InitAndAddTabPages();
            return view;
        }
    }
}
