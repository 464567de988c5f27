/*
 * Maps a sensor to its settings control by checking its runtime type against three sensor classes;
 * any other sensor yields null, so no panel is shown.
 */
using core.project;
using core.sensors;
using core.util;
using cydetra.gui.design;

using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.sensors {
	internal class SensorControlManager {
		internal static FrameworkElement create(Sensor sensor) {
			if(sensor is SensorEL) {
				return new SensorELControl(sensor as SensorEL);
			} else if(sensor is SensorWebcam) {
				return new SensorWebcamControl(sensor as SensorWebcam);
			} else if(sensor is SensorLSL) {
				return new SensorLSLControl(sensor as SensorLSL);
			}
			return null;
		}
	}
}
