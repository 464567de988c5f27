/*
 * Stores values tagged with a timestamp and drops entries older than the lifespan only when clean
 * runs, either directly or through get. Until then, count still includes expired entries.
 */
using core.vecmath;
using System.Collections.Generic;
using System.Linq;

namespace core.util
{
    public class AgingSet<T>
    {
        private List<KeyValuePair<TimePointUS, T>> s;
        private DurationUS m_lifeSpan;

        public AgingSet(DurationUS lifeSpan)
        {
            s = new List<KeyValuePair<TimePointUS, T>>();
            m_lifeSpan = lifeSpan;
        }

        public int count { get { return s.Count; } }

        public void add(T value, TimePointUS? timepoint = null)
        {
            // An omitted timepoint defaults to the current time. Any explicit time, past or
            // future, is stored as given.
            TimePointUS tp = timepoint.GetValueOrDefault(TimePointUS.nowUnixUTC);
            s.Add(new KeyValuePair<TimePointUS, T>(tp, value));
        }

        public List<T> get(bool cleaned=true)
        {
            if ( cleaned )
                clean();

            // OrderBy is stable, so entries with equal timestamps keep their insertion order.
            return s.OrderBy(a => a.Key).Select(a => a.Value).ToList();
        }
    
        public void clean()
        {
            TimePointUS now = TimePointUS.nowUnixUTC;
            // The cutoff is now minus the lifespan. An entry stamped exactly at the cutoff
            // survives.
            s.RemoveAll(a => a.Key < (now-m_lifeSpan));
        }
    }
}
