/*
 * Handle control that re-raises its resizer's click as ResizerClick, with the control itself as
 * sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace cydetra.gui.design
{
	public partial class ResizeNodeControl : UserControl
	{
		public event EventHandler<RoutedEventArgs> ResizerClick;

		public ResizeNodeControl()
		{
			InitializeComponent();
		}

		private void onResizer_Click(object sender, RoutedEventArgs e)
		{
			ResizerClick?.Invoke(this, e);
		}
	}
}
