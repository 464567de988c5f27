using System.Collections.Generic;
using core.vecmath;

namespace core.eventdetection
{
    public class ETPreprocessedData
    {
        private List<Fixation> fixations;

        public ETPreprocessedData(List<Fixation> fixations)
        {
            this.fixations = fixations;
        }

        public List<Fixation> getFixations()
        {
            return this.fixations;
        }
    }
}
