// Stand-in for the maker's theme library (Zallevia.ThemeLoader): it loads no theme and only runs the
// control's own InitializeComponent, so that the plug-in's views are built as they are written.
namespace Zallevia.ThemeLoader
{
    using System;

    public static class ThemeLoaderService
    {
        public static void LoadZalleviaThemeDlls(object control, Action initializeComponent)
        {
            initializeComponent?.Invoke();
        }
    }
}
