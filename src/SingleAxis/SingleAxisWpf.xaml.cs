using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.Helper;
using Panel = System.Windows.Forms.Panel;

namespace Zallevia.Robotics.SingleAxis
{
	/// <summary>
	/// Interaction logic for SingleAxisWpf.xaml
	/// </summary>
	public partial class SingleAxisWpf : UserControl
	{
		public static readonly DependencyProperty SingleAxisProperty = DependencyProperty.Register(nameof(SingleAxis),
			typeof(ISingleAxisObject), typeof(SingleAxisWpf), new PropertyMetadata(null,SingleAxisChanged));

		/// <summary>
		/// The scroll viewer above this view's host.
		/// </summary>
		private ScrollViewer _scrollViewer;

		public ISingleAxisObject SingleAxis
		{
			get => (ISingleAxisObject) GetValue(SingleAxisProperty);
			set => SetValue(SingleAxisProperty,value);
		}

		private static void SingleAxisChanged(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Runs only on a SingleAxisWpf whose host already exists.
			if (!(dependencyObject is SingleAxisWpf singleAxisWpf) || (singleAxisWpf.SingleAxisWindowsFormsHost is null))
				return;

			if (dependencyPropertyChangedEventArgs.NewValue == null)
			{
				singleAxisWpf.SingleAxisWindowsFormsHost.Child = null;
			}
			else
			{
				try
				{
					// The new value is cast to a Windows Forms UserControl, so any other
					// ISingleAxisObject throws InvalidCastException here.
					singleAxisWpf.SingleAxisWindowsFormsHost.Child = new Panel
					{
						Dock = System.Windows.Forms.DockStyle.Fill,
						Controls = {(System.Windows.Forms.UserControl) dependencyPropertyChangedEventArgs.NewValue}
					};

					singleAxisWpf.SingleAxisWindowsFormsHost.Child.MouseWheel += singleAxisWpf.ChildOnMouseWheel;

					// May find no ScrollViewer, leaving the field null so wheel events do nothing.
					singleAxisWpf._scrollViewer = XamlHelper.FindParentOfType<ScrollViewer>(singleAxisWpf.SingleAxisWindowsFormsHost);
				}
				catch(System.ComponentModel.Win32Exception)
				{
					// In some occurances (with fast scrolling) MouseWheel event gets raised after control
					// is removed from winformhost to different container causing a Win32 exception.
					// This catch block is mandatory for preventing failure of the application
				}
			}
		}

		private void ChildOnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Subtracting Delta makes the content move up when the wheel turns away from the user,
			// e.g. Delta 120 at offset 300 gives offset 180.
			_scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
		}

		public SingleAxisWpf()
		{
			Zallevia.ThemeLoader.ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
		}
	}
}
