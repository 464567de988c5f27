/*
 * Shows a rectangle's x, y, width and height as two-decimal text and turns user edits and stacking
 * buttons into events. The owner pushes rectangles through update. While a textbox has focus,
 * those rectangles are held back and applied when focus leaves. Typed input is filtered to a
 * signed decimal pattern, and changes the control writes itself are not reported back.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using core.util;
using core.vecmath;
using cydetra.gui.stimulus;
using static cydetra.gui.stimulus.ZLayering;

namespace cydetra.gui.design
{
	public partial class PositionPropertyControl : UserControl
	{
        /// <summary>
        /// Matches partial numbers so typing can pass through them: "", "-", "3.", ".5" and "-3.25"
        /// match, while "1.2.3" and "1e5" do not.
        /// </summary>
        private static readonly Regex s_rexFloatingPoint = new Regex(@"^-?\d*(\.\d*)?$");

        /// <summary>
        /// Only the latest rectangle received during focus is kept. It is applied and cleared when
        /// focus is lost.
        /// </summary>
        private Rect2d? _updateRectPostponed = null;
        private bool _isTextboxFocused = false;
        /// <summary>
        /// Raised while updateValues writes the textboxes, so the TextChanged handlers skip those
        /// writes.
        /// </summary>
        private bool _isUpdatedFromBehind = false;


        public event EventHandler<bool> TextBoxFocusedChanged;
		public event EventHandler<Point2d> PositionPropertyChanged;
        public event EventHandler<Vector2d> SizePropertyChanged;
        public event EventHandler<ZIndexChange> ZIndexPropertyChanged;


        public PositionPropertyControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Since -0.0 == 0.0 is true, each negative zero becomes positive zero and is shown as
		/// "0.00" rather than "-0.00".
		/// </summary>
		private void cleanMinusZero(ref Rect2d rect)
		{
			rect.x = rect.x == 0.0 ? 0.0 : rect.x; 
			rect.y = rect.y == 0.0 ? 0.0 : rect.y;
			rect.w = rect.w == 0.0 ? 0.0 : rect.w;
			rect.h = rect.h == 0.0 ? 0.0 : rect.h;
		}


		public void update(Rect2d rect, bool isDraggable, bool isResizable)
		{
			updateValues(rect);

			xTextbox.IsEnabled = isDraggable;
			yTextbox.IsEnabled = isDraggable;

			widthTextbox.IsEnabled = isResizable;
			heightTextbox.IsEnabled = isResizable;

			// The panel collapses when the element can be neither moved nor resized.
			this.Visibility = (isDraggable || isResizable) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void updateValues(Rect2d rect)
		{
			if (_isTextboxFocused)
			{
				_updateRectPostponed = rect;
			} else
			{
				cleanMinusZero(ref rect);
				_isUpdatedFromBehind = true;
				xTextbox.Text = string.Format("{0:0.00}", rect.x);
				yTextbox.Text = string.Format("{0:0.00}", rect.y);
				widthTextbox.Text = string.Format("{0:0.00}", rect.w);
				heightTextbox.Text = string.Format("{0:0.00}", rect.h);
				_isUpdatedFromBehind = false;
			}
		}

		private void onPreviewKeyDownFilterSpace(object sender, KeyEventArgs e)
		{
			e.Handled = e.Key == Key.Space;
		}
		
		private void onPreviewInputCheckIsFloatingPoint(object sender, TextCompositionEventArgs e)
		{
			Assert.assert(sender == e.Source);
			Assert.assert(sender is TextBox);
			TextBox textbox = (TextBox) sender;
			// Builds the text as it would read once the input replaces the selection. For "12.5"
			// with "2" selected, typing "." gives "1..5", which is rejected.
			string text = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, e.Text);
			e.Handled = !s_rexFloatingPoint.IsMatch(text);
		}

		private void onFocusChangeUpdateTextbox(object sender, DependencyPropertyChangedEventArgs e)
		{
			_isTextboxFocused = (bool)e.NewValue;
			if (!_isTextboxFocused && _updateRectPostponed != null)
			{
				updateValues(_updateRectPostponed.Value);
				_updateRectPostponed = null;
			}
			TextBoxFocusedChanged?.Invoke(this, _isTextboxFocused);
		}        

       private void onPositionChanged(object sender, TextChangedEventArgs e)
        {
			if (!_isUpdatedFromBehind)
			{
				// Both boxes are parsed on every change, so editing x also reports the current y.
				// An incomplete value such as "-" or an empty box throws, and no event is raised.
				try
				{
					double x = Convert.ToDouble(xTextbox.Text);
					double y = Convert.ToDouble(yTextbox.Text);
					PositionPropertyChanged?.Invoke(this, new Point2d(x, y));
				}
				catch { }
			}
		}

        private void onSizeChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isUpdatedFromBehind)
            {
                // As with position, a failed parse of either box skips the event.
                try
                {
                    double w = Convert.ToDouble(widthTextbox.Text);
                    double h = Convert.ToDouble(heightTextbox.Text);
                    SizePropertyChanged?.Invoke(this, new Vector2d(w, h));
                }
                catch { }
            }
        }

        private void onZIndexBottomClicked(object sender, RoutedEventArgs e)
        {
            ZIndexPropertyChanged?.Invoke(this, ZIndexChange.Bottom);
        }

        private void onZIndexDownClicked(object sender, RoutedEventArgs e)
        {
            ZIndexPropertyChanged?.Invoke(this, ZIndexChange.Down);
        }

        private void onZIndexUpClicked(object sender, RoutedEventArgs e)
        {
            ZIndexPropertyChanged?.Invoke(this, ZIndexChange.Up);
        }

        private void onZIndexTopClicked(object sender, RoutedEventArgs e)
        {
            ZIndexPropertyChanged?.Invoke(this, ZIndexChange.Top);
        }
    }
}
