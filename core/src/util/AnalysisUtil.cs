/*
 * Picks palette brushes for recordings and AOIs, and picks black or white text that contrasts with
 * a solid background.
 */
using core.project;
using System.Windows.Media;

namespace core.util
{
    public static class AnalysisUtil
    {
        public static Brush getRecordingBrush(int recordIndex)
        {
            Brush[] colors = ColorUtil.ColorSeries729;
            return colors[recordIndex % colors.Length]; 

        }

        public static Brush getBrush(StimulusContentAoi aoi)
        {
            Brush[] colors = ColorUtil.ColorSeries64;
            int n = colors.Length;
            // Indexes from the end of the palette, so colorID 0 gets the last color and colorID 1
            // the one before it.
            return colors[(n-1) - (aoi.colorID % n)];
        }

        public static Brush getForegroundBrush(Brush background)
        {
            Color c = (background as SolidColorBrush).Color;
            // Weighted brightness: yellow (255,255,0) scores about 226, so it gets black text,
            // while pure red scores about 76 and gets white.
            if ( ( (c.R * 0.299) + (c.G * 0.587) + (c.B * 0.114) ) > 186 )
                return Brushes.Black;
            else
                return Brushes.White;
        }
    }
}
