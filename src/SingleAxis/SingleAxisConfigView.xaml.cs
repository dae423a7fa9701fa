namespace Zallevia.Robotics.SingleAxis
{
    using System.Windows.Controls;
    using Zallevia.ThemeLoader;

    /// <summary>
    /// Interaction logic for SingleAxisConfigView.xaml
    /// </summary>
    public partial class SingleAxisConfigView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleAxisConfigView" /> class.
        /// </summary>
        public SingleAxisConfigView()
        {
            // The theme loader is given InitializeComponent, so the XAML is loaded through the
            // loader rather than called directly.
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }

        #endregion  Constructors
    }
}
