using System.Collections.Generic;
using System.Linq;
using core.vecmath;

namespace core.eventdetection
{
    public class ETPreprocessedData
    {
        private List<Fixation> fixations;

        /// <summary> End of the eye data: the last sample's time where known, else the end of the last fixation. </summary>
        public TimePointUS endUS { get; }

        public ETPreprocessedData(List<Fixation> fixations, TimePointUS? endUS = null)
        {
            this.fixations = fixations;
            this.endUS = endUS ?? (fixations.Count > 0 ? fixations.Max(fixation => fixation.tEndUS) : TimePointUS.ZERO);
        }

        public List<Fixation> getFixations()
        {
            return this.fixations;
        }
    }
}
