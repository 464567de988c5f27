/*
 * Holds one recording's eye data: the sample rate, the active stimulus plane, and lists of gaze
 * samples and event samples, which both constructors create empty for callers to fill.
 */
using eyelogic;
using System.Collections.Generic;
using core.project;
using core.util;
using core.vecmath;
using core.eventdetection;
using core.presentation;
using static eyelogic.ELCsApi;

namespace core.sensors
{
    //bundle recording information
    public class DataEL
    {
        public double frameRate;                        //sample rate of eye data
        public StimulusPlane stimulusPlane;             //(active) stimulus screen
        public List<GazeSample> samples;
        public List<EventSample> nodes;


        public DataEL(double frameRate, ScreenConfig screen)
        {
            this.frameRate = frameRate;
            // Builds the plane from the screen's physical size in millimetres and its pixel
            // resolution; the last three arguments are fixed for every screen.
            stimulusPlane = StimulusFactory.create(new Vector2d(screen.physicalSizeX_mm, screen.physicalSizeY_mm), screen.resolutionX, screen.resolutionY, 0.0, 0.0, 20.0);
            samples = new List<GazeSample>();
            nodes = new List<EventSample>();
        }

        /// <summary>
        /// Takes a ready plane instead of building one from a screen configuration.
        /// </summary>
        public DataEL(double frameRate, StimulusPlane stimulusPlane)
        {
            this.frameRate = frameRate;
            this.stimulusPlane = stimulusPlane;
            samples = new List<GazeSample>();
            nodes = new List<EventSample>();
        }
    }
}
