// Small working replacement for ColorPicker.PortableColorPicker (the ColorPicker library is not served).
// A saturation/value square over the current hue, a hue bar beside it and a swatch of the selected colour
// below: press or drag in the square or the bar to pick. SelectedColor keeps its alpha. ColorChanged is
// raised on every change of SelectedColor, by the user or by code; mouse events are not marked handled,
// so MouseUp reaches handlers on the picker after a drag.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPicker
{
    public class PortableColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(PortableColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onSelectedColorChanged));

        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColorChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PortableColorPicker));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedEventHandler ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private double _hue;        // 0..360
        private double _saturation; // 0..1
        private double _value;      // 0..1
        private bool _picking;

        private readonly Rectangle _hueBase = new Rectangle();
        private readonly Grid _svArea = new Grid { Height = 100 };
        private readonly Rectangle _hueBar = new Rectangle { Width = 16, Margin = new Thickness(4, 0, 0, 0) };
        private readonly Border _swatch = new Border { Height = 16, Margin = new Thickness(0, 4, 0, 0), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray };

        public PortableColorPicker()
        {
            _svArea.Children.Add(_hueBase);
            _svArea.Children.Add(new Rectangle { Fill = new LinearGradientBrush(Colors.White, Color.FromArgb(0, 255, 255, 255), 0.0) });
            _svArea.Children.Add(new Rectangle { Fill = new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black, 90.0) });

            var hues = new GradientStopCollection();
            for (int i = 0; i <= 6; i++)
            {
                hues.Add(new GradientStop(fromHsv(i * 60.0, 1.0, 1.0, 255), i / 6.0));
            }
            _hueBar.Fill = new LinearGradientBrush(hues, 90.0);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(_hueBar, 1);
            Grid.SetRow(_swatch, 1);
            Grid.SetColumnSpan(_swatch, 2);
            grid.Children.Add(_svArea);
            grid.Children.Add(_hueBar);
            grid.Children.Add(_swatch);
            Content = grid;

            attachDrag(_svArea, p =>
            {
                _saturation = clamp01(p.X / _svArea.ActualWidth);
                _value = 1.0 - clamp01(p.Y / _svArea.ActualHeight);
            });
            attachDrag(_hueBar, p =>
            {
                _hue = clamp01(p.Y / _hueBar.ActualHeight) * 360.0;
            });

            fromColor(SelectedColor);
            updateVisuals();
        }

        private void attachDrag(FrameworkElement area, Action<Point> pick)
        {
            area.MouseLeftButtonDown += (s, e) =>
            {
                area.CaptureMouse();
                pickAt(area, pick, e);
            };
            area.MouseMove += (s, e) =>
            {
                if (area.IsMouseCaptured)
                {
                    pickAt(area, pick, e);
                }
            };
            area.MouseLeftButtonUp += (s, e) => area.ReleaseMouseCapture();
        }

        private void pickAt(FrameworkElement area, Action<Point> pick, MouseEventArgs e)
        {
            if (area.ActualWidth <= 0 || area.ActualHeight <= 0) return;

            pick(e.GetPosition(area));

            _picking = true;
            try
            {
                SelectedColor = fromHsv(_hue, _saturation, _value, SelectedColor.A);
            }
            finally
            {
                _picking = false;
            }
            updateVisuals();
        }

        private static void onSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PortableColorPicker)d;
            if (!picker._picking)
            {
                picker.fromColor((Color)e.NewValue);
                picker.updateVisuals();
            }
            picker.RaiseEvent(new RoutedEventArgs(ColorChangedEvent, picker));
        }

        private void updateVisuals()
        {
            _hueBase.Fill = new SolidColorBrush(fromHsv(_hue, 1.0, 1.0, 255));
            _swatch.Background = new SolidColorBrush(SelectedColor);
        }

        /// <summary>Sets hue, saturation and value from a colour; the hue stays where it is for greys.</summary>
        private void fromColor(Color c)
        {
            double r = c.R / 255.0, g = c.G / 255.0, b = c.B / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;

            _value = max;
            _saturation = max > 0 ? delta / max : 0.0;
            if (delta > 0)
            {
                double h;
                if (max == r) h = (g - b) / delta;
                else if (max == g) h = 2.0 + (b - r) / delta;
                else h = 4.0 + (r - g) / delta;
                _hue = (h * 60.0 + 360.0) % 360.0;
            }
        }

        private static Color fromHsv(double hue, double saturation, double value, byte alpha)
        {
            double c = value * saturation;
            double h = (hue % 360.0) / 60.0;
            double x = c * (1.0 - Math.Abs(h % 2.0 - 1.0));
            double r = 0, g = 0, b = 0;
            switch ((int)h)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            double m = value - c;
            return Color.FromArgb(alpha, toByte(r + m), toByte(g + m), toByte(b + m));
        }

        private static byte toByte(double v)
        {
            return (byte)Math.Round(clamp01(v) * 255.0);
        }

        private static double clamp01(double v)
        {
            return Math.Min(1.0, Math.Max(0.0, v));
        }
    }
}
