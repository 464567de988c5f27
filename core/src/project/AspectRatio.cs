/*
 * Maps an index to a fixed width-to-height ratio and keeps both for reading back.
 */
namespace core.project
{
    public class AspectRatio
    {
        private int _index;
        private double _aspect;

        public AspectRatio(int index)
        {
            // Index 0 gives 16:9, 1 gives 16:10 (1.6) and 2 gives 4:3; any other index leaves the
            // ratio at 0.0.
            switch (index)
            {
                case 1:
                {
                    _aspect = 16.0 / 10.0;
                }

                break;

                case 0:
                {
                    _aspect = 16.0 / 9.0;
                }

                break;

                case 2:
                {
                    _aspect = 4.0 / 3.0;
                }

                break;
            }
            _index = index;
        }

        public int getIndex()
        {
            return _index;
        }

        public double getAspect()
        {
            return _aspect;
        }
    }
}
