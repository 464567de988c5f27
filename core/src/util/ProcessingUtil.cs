/*
 * Signal helpers for the analysis charts.
 */
using System.Collections.Generic;

namespace core.util
{
    public static class ProcessingUtil
    {
        /// <summary>
        /// Reduces the signal to targetLength values, each the mean of an equal share of the
        /// input, so value i stands for the same fraction of the time as input sample i·n/targetLength.
        /// </summary>
        public static List<double> downsample(List<double> signal, int targetLength)
        {
            var result = new List<double>(targetLength);
            for (int i = 0; i < targetLength; i++)
            {
                int first = (int)((long)i * signal.Count / targetLength);
                int last = (int)((long)(i + 1) * signal.Count / targetLength);
                double sum = 0.0;
                for (int j = first; j < last; j++)
                {
                    sum += signal[j];
                }
                result.Add(last > first ? sum / (last - first) : signal[first]);
            }
            return result;
        }
    }
}
