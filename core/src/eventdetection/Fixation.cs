/*
 * Holds one fixation's position and its start and end times, and derives its duration.
 */
using core.vecmath;

namespace core.eventdetection
{
    public struct Fixation
    {
        public Point2d pos;
        public TimePointUS tStartUS;
        public TimePointUS tEndUS;
        public DurationUS durationUS => tEndUS - tStartUS;
    }
}
