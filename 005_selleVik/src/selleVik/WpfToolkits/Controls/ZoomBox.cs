/*
 * Declares a control whose only member is a settable ScrollViewer dependency property, registered
 * with no default and no change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace selleVik.WpfToolkits.Controls
{
	public class ZoomBox : Control
	{
		public ScrollViewer ScrollViewer
		{
			get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
			set { SetValue(ScrollViewerProperty, value); }
		}
		public ZoomBox()
		{

		}


		public static readonly DependencyProperty ScrollViewerProperty =
			DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ZoomBox));


	}
}
