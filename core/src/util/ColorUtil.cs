using System;
using System.Windows.Media;

namespace core.util
{
    /// <summary>
    /// Colour helpers. makeARGB32FromHSV touches no WPF type (the heat map runs without WPF); the brush
    /// series are built on first use, in a class of their own.
    /// </summary>
    public static class ColorUtil
    {
        /// <summary>
        /// HSV colour (hue in degrees, saturation, value and alpha in 0..1) as a 32-bit ARGB value (Bgra32 pixel).
        /// </summary>
        public static int makeARGB32FromHSV(double hueDeg, double saturation, double value, double alpha)
        {
            double h = ((hueDeg % 360.0) + 360.0) % 360.0 / 60.0;
            double c = value * saturation;
            double x = c * (1.0 - Math.Abs(h % 2.0 - 1.0));
            double m = value - c;

            double r, g, b;
            switch ((int)h)
            {
                case 0: r = c; g = x; b = 0; break;
                case 1: r = x; g = c; b = 0; break;
                case 2: r = 0; g = c; b = x; break;
                case 3: r = 0; g = x; b = c; break;
                case 4: r = x; g = 0; b = c; break;
                default: r = c; g = 0; b = x; break;
            }

            int a8 = toByte(alpha);
            int r8 = toByte(r + m);
            int g8 = toByte(g + m);
            int b8 = toByte(b + m);
            return (a8 << 24) | (r8 << 16) | (g8 << 8) | b8;
        }

        private static int toByte(double v)
        {
            return (int)Math.Round(Math.Clamp(v, 0.0, 1.0) * 255.0);
        }

        /// <summary>729 (9*9*9) distinct frozen brushes.</summary>
        public static Brush[] ColorSeries729 => BrushSeries.series729;

        /// <summary>64 (4*4*4) distinct frozen brushes.</summary>
        public static Brush[] ColorSeries64 => BrushSeries.series64;

        private static class BrushSeries
        {
            public static readonly Brush[] series729 = make(9);
            public static readonly Brush[] series64 = make(4);

            // levels^3 colours: hues spread by the golden angle so that neighbours differ, in levels^2 hues
            // per brightness tier
            private static Brush[] make(int levels)
            {
                int n = levels * levels * levels;
                var series = new Brush[n];
                for (int i = 0; i < n; i++)
                {
                    int tier = i / (levels * levels);
                    double hue = (i % (levels * levels)) * 137.50776405;
                    double value = 1.0 - 0.5 * tier / levels;
                    int argb = makeARGB32FromHSV(hue, 0.85, value, 1.0);
                    var brush = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
                    brush.Freeze();
                    series[i] = brush;
                }
                return series;
            }
        }
    }
}
