using System;
using core.vecmath;

namespace core.eventdetection
{
    public class MathHelper
    {

        //https://stackoverflow.com/questions/2827393/angles-between-two-n-dimensional-vectors
        public static double computeAngle(Vector3d v, Vector3d w)
        {
            double normProd = v.normSqr() * w.normSqr();

            //to avoid numerical instabilities, return 0 if one of the norms is too small.
            if (normProd < 1e-10)
                return 0; 

            return Math.Acos(Math.Max(Math.Min(v.dot(w) / Math.Sqrt(normProd), 1), -1));
        }
    }

        /// <summary>
        /// Model of a view plane.
        /// </summary>
        public struct StimulusPlane
        {
            /// <summary> Position of the middle point of the window. Has to have the format (x,10,25), assumed to be the middle of the view plane. </summary>
            public Point3d position;

            /// <summary>  Up vector of the display surface. Should be of length 1.0 </summary>
            public Vector3d up;

            /// <summary> Right vector of the display surface. Should be of length 1.0 </summary>
            public Vector3d right;

            /// <summary> Physical surface size of the viewing plane in millimeters. </summary>
            public Vector2d physicalSizeMM;

            /// <summary>  Resolution of the viewing plane in pixels. Should have the same ratio as physicalSizeMM. </summary>
            public double resolutionX;

            /// <summary>Resolution of the viewing plane in pixels. Should have the same ratio as physicalSizeMM. </summary>
            public double resolutionY;

            /// <summary> Monitor size in inches, length of the diagonal. </summary>
            public double monitorSizeInch => physicalSizeMM.norm() / mmPerInch;

            /// <summary> Multiplier to convert mm to inches. </summary>
            const double mmPerInch = 25.4;
        }

        public class StimulusFactory
        {

            /// <summary>
            /// Create a stimulus from its physical size and resolution and the placement of the eye tracker.
            /// @param mmTrackerInFrontOfScreen Distance of the eye tracker to the screen
            /// @param mmTrackerBelowScreen Distance of the eye tracker below the screen
            /// @param angleDeg Angle of the eye tracker in degrees.
            //// @return The display (stimulus) object.
            /// </summary>
            public static StimulusPlane create(Vector2d physicalSize, int resolutionX, int resolutionY, double mmTrackerInFrontOfScreen, double mmTrackerBelowScreen, double angleDeg)
            {
                // position of the camera in real world coordinates
                // assumption: distance of the display to the table is roughly 25
                Vector3d cameraPositionEstimate = new Vector3d(0, 17.5, 25.0);

                // position of the camera relative to the center of the display from view of the participant
                // dist* is the distance between the camera and display
                double distTop = Math.Sin(angleDeg * Math.PI / 180);
                double distFront = Math.Cos(angleDeg * Math.PI / 180);
                Point3d positionOffset = new Point3d(0, distTop * mmTrackerBelowScreen + distFront * mmTrackerInFrontOfScreen,
                    distFront * mmTrackerBelowScreen - distTop * mmTrackerInFrontOfScreen);

                Point3d monitorPosition = cameraPositionEstimate.add(positionOffset);
                Vector3d up = new Vector3d(0, distTop, distFront);
                Vector3d right = new Vector3d(1, 0, 0);

                StimulusPlane stimulus = new StimulusPlane();
                stimulus.position = monitorPosition;
                stimulus.up = up;
                stimulus.right = right;
                stimulus.physicalSizeMM = physicalSize;
                stimulus.resolutionX = resolutionX;
                stimulus.resolutionY = resolutionY;
                return stimulus;
            }

            public static Matrix2d3dH createTransformationScreenToWorld(StimulusPlane stimulusPlane)
            {
                Vector3d right = stimulusPlane.right;
               Vector3d up = stimulusPlane.up.negate();

                if (right.dot(up) > 1e-8)
                {
                    return new Matrix2d3dH();
                }


                // gaze to world coordinates
                Vector2d toScale = new Vector2d(
                        stimulusPlane.physicalSizeMM.x / (stimulusPlane.resolutionX),
                        stimulusPlane.physicalSizeMM.y / (stimulusPlane.resolutionY));
                Point3d corner = stimulusPlane.position.sub(right.mult(stimulusPlane.physicalSizeMM.x * 0.5));
                Point3d corner2 = corner.sub(up.mult(stimulusPlane.physicalSizeMM.y));


                return new Matrix2d3dH(
                        right.x * toScale.x, up.x * toScale.y, corner2.x,
                        right.y * toScale.x, up.y * toScale.y, corner2.y,
                        right.z * toScale.x, up.z * toScale.y, corner2.z);

            }

        }
    }
