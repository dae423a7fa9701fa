using System.Windows.Controls;
using Zallevia.ThemeLoader;

//This is the Winforms version of the FTLTypes Editor
namespace Zallevia.Robotics.FTLTypes
{
    public partial class FTLTypesEditorView : UserControl
    {
        public FTLTypesEditorView()
        {
            // InitializeComponent runs through the theme loader so the theme DLLs are loaded for
            // this control first.
            ThemeLoaderService.LoadZalleviaThemeDlls(this, () => InitializeComponent());
        }
    }
}
