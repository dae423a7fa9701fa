using System.Windows;
using System.Windows.Controls;
using _3S.CoDeSys.TabularDeclarationEditor;
using Zallevia.ThemeLoader;

namespace Zallevia.Robotics.Robot.FtlGvl
{
    /// <summary>
    ///     Interaction logic for FTLGlobalVarListEditorView.xaml
    /// </summary>
    public partial class FTLGlobalVarListEditorView : UserControl
    {
        /// <summary>
        /// Registered with a null default, so the change callback only runs once a real editor is
        /// assigned from outside the view.
        /// </summary>
        public static readonly DependencyProperty SwitchableDeclEditorProperty = DependencyProperty.Register(
            "SwitchableDeclEditor", typeof(ISwitchableDeclarationEditor), typeof(FTLGlobalVarListEditorView),
            new PropertyMetadata(null, OnSwitchableDeclEditorChanged));

        /// <summary>
        ///     Constructor
        /// </summary>
        public FTLGlobalVarListEditorView() { ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent); }

        /// <summary>
        ///     Callback function which is called after the value of <see cref="SwitchableDeclEditor" /> dependency property was
        ///     changed
        /// </summary>
        /// <param name="d">FTLGlobalVarListEditorView</param>
        /// <param name="e">SwitchableDeclEditor changed event args</param>
        private static void OnSwitchableDeclEditorChanged(DependencyObject d,
                                                          DependencyPropertyChangedEventArgs e)
        {
            var control = d as FTLGlobalVarListEditorView;
            // A null new value leaves the previously hosted editor in place, because the host
            // child is only ever replaced here, never cleared.
            if (control == null || e.NewValue == null)
                return;
            var switchableDeclEditor = (ISwitchableDeclarationEditor) e.NewValue;
            // The editor is forced into classic mode every time it is attached, whatever mode it
            // was in before.
            switchableDeclEditor.Mode = SwitchableDeclarationEditorMode.Classic;
            switchableDeclEditor.Control.Dock = System.Windows.Forms.DockStyle.Fill;
            // Assigning the child moves the Windows Forms control into this host, so the same
            // editor instance should not be shown in a second host at once.
            control.ftlGvlWinFormsHost.Child = switchableDeclEditor.Control;
        }

        /// <summary>
        /// This property should be set from outside with a switchable declaration editor
        /// </summary>
        public ISwitchableDeclarationEditor SwitchableDeclEditor
        {
            get { return (ISwitchableDeclarationEditor) GetValue(SwitchableDeclEditorProperty); }
            set { SetValue(SwitchableDeclEditorProperty, value); }
        }
    }
}
