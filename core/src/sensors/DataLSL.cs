/*
 * Models a recorded stream: DataLSL keeps its channel count, sampling rate and source details,
 * with lists of LSLSample readings and event nodes. Each LSLSample pairs a value list with two
 * time stamps and an epoch number.
 */
using System;
using System.Collections.Generic;

namespace core.sensors
{
    public class DataLSL
    {
        public string id;
        
        public int channels;
        public string datatype;
        public int samplingRate;
        public string source;
        public List<LSLSample> samples;
        public List<project.EventSample> nodes;

        public DataLSL(int channels, int samplingRate)
        {
            this.channels = channels;
            this.samplingRate = samplingRate;

            // Both lists start empty rather than null, so callers can append right away; id,
            // datatype and source stay null until set.
            samples = new List<LSLSample>();
            nodes = new List<project.EventSample>();
        }
    }

    public class LSLSample
    {
        public TimeSpan time;
        public double lslTime;
        public int epoch;
        public List<double> samples;

        public LSLSample()
        {
            // The value list starts empty, so a new sample holds no readings until values are
            // added.
            samples = new List<double>();
        }
    }
}
