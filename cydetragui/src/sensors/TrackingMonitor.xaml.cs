using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using eyelogic;
using core.diagnostics;

namespace cydetra.gui.sensors
{
    public partial class TrackingMonitor : UserControl
    {

        public class HeadSampleEventArgs : EventArgs
        {
            public HeadSample Sample;
            public bool TrackingLeftPOR;
            public bool TrackingRightPOR;
            public bool TrackingAnyPOR;
            public bool TrackingLeftBase;
            public bool TrackingRightBase;
            public bool TrackingAnyBase;
            public bool TrackingBothBase;
            public bool ValidSample;
        }
        private delegate void DeviceInformationDelegate();
        public struct EyeSample
        {
            public bool porValid;
            public Point2d porFiltered;
            public Point3d basePoint;
            public double pupilRadius;
        };
        public struct HeadSample
        {
            public long timestamp;
            public int frameIndex;
            public bool porFilteredValid;
            public Point2d porFiltered;
            public EyeSample left;
            public EyeSample right;
        };
        private delegate void HeadSampleDelegate();
        public struct TrackingBoxSettings
        {
            public int mode;
            public double nearWorkingDistance;
            public double farWorkingDistance;
            public double cameraHorizontalFOV;
            public double cameraVerticalFOV;
        };
        private delegate void TrackingInformationDelegate();
        private double MinEyeSizeRel = 0.08;
        private double MaxEyeSizeRel = 0.16;
        private Point2d LastLeftEyePositionRel;
        private double LastLeftEyeSizePX;
        private DateTime TimestampSinceLastLeftValidData;
        private Point2d LastRightEyePositionRel;
        private double LastRightEyeSizePX;
        private DateTime TimestampSinceLastRightValidData;
        private Point2d LastDistanceEyePositionRel;
        private Point2d LastDistanceEyePositionPX;
        private double LastAngleEyePosition;
        private double Distance;
        private double DistanceDelta;
        private TrackingBoxSettings TrackingInformation;
        private enum Validity
        {
            Valid,
            Invalid,
            Old
        }
        public TrackingMonitor()
        {
            InitializeComponent();
            TimestampSinceLastLeftValidData = DateTime.Now;
            TimestampSinceLastRightValidData = DateTime.Now;
            TrackingInformation.mode = 0;
            TrackingInformation.nearWorkingDistance = 400.0;
            TrackingInformation.farWorkingDistance = 800.0;
            TrackingInformation.cameraHorizontalFOV = 0.57595;
            TrackingInformation.cameraVerticalFOV = 0.533295;
        }
        public void Cleanup()
        {
            Logging.info(this, LogTag.Sensor);
            base.Dispatcher.BeginInvoke(
                new Action(
                    delegate ()
                    {
                        System.Threading.Thread.Sleep(50);
                        this.LeftBlinkRect.Visibility = Visibility.Hidden;
                        this.RightBlinkRect.Visibility = Visibility.Hidden;
                        this.LeftEyeEllipse.Visibility = Visibility.Hidden;
                        this.RightEyeEllipse.Visibility = Visibility.Hidden;
                        this.DistanceLabel.Visibility = Visibility.Hidden;
                    }
                    )
                );
        }
        DateTime timeOld;
        //=====================================================================
        // Handles received gaze samples.
        //=====================================================================
        public void onGazeSample(Object sensor, GazeSample sample)
        {
            if ((DateTime.Now - timeOld).TotalMilliseconds > 20)
            {

                // Create sample structures from the gaze sample:
                EyeSample leftEye = new EyeSample
                {
                    porFiltered = sample.porFiltered,
                    porValid = sample.eyePositionLeft.x == Double.MinValue ? false : true,
                    pupilRadius = sample.pupilRadiusLeft,
                    basePoint = sample.eyePositionLeft
                };
                EyeSample rightEye = new EyeSample
                {
                    porFiltered = sample.porFiltered,
                    porValid = sample.eyePositionRight.x == Double.MinValue ? false : true,
                    pupilRadius = sample.pupilRadiusRight,
                    basePoint = sample.eyePositionRight
                };
                HeadSample head = new HeadSample
                {
                    left = leftEye,
                    right = rightEye,
                    frameIndex = sample.index,
                    timestamp = sample.timestampMicroSec,
                    porFiltered = sample.porFiltered,
                    porFilteredValid = (sample.porFiltered.x == Double.MinValue ? false : true)
                };

                // Invoke visualization:
                UpdateSampleInvoke(new HeadSampleEventArgs
                {
                    Sample = head,
                    TrackingAnyPOR = sample.porFiltered.x != double.MinValue,
                    TrackingLeftPOR = sample.porLeft.x != double.MinValue,
                    TrackingRightPOR = sample.porRight.x != double.MinValue,
                    TrackingLeftBase = sample.eyePositionLeft.x != Double.MinValue,
                    TrackingRightBase = sample.eyePositionRight.x != Double.MinValue,
                    TrackingAnyBase = sample.eyePositionLeft.x != double.MinValue || sample.eyePositionRight.x != Double.MinValue,
                    TrackingBothBase = sample.eyePositionLeft.x != double.MinValue && sample.eyePositionRight.x != Double.MinValue,
                    ValidSample = true
                });
                timeOld = DateTime.Now;
            }
        }
        private void UpdateSampleInvoke(HeadSampleEventArgs args)
        {
            // *** IMPORTANT ***
            // ALL VISUALIZATION CODE RUNS ON GUI THREAD TO AVOID ACCESSING SHARED RESOURCES 
            // FROM MULTIPLE THREADS
            // INVOKE ASYNCHRONOUSLY TO AVOID BLOCKING
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Send,
                        new HeadSampleDelegate(
                            delegate ()
                            {
                                this.UpdateSample(args);
                            }
                        )
                    );
                }
                else
                {
                    UpdateSample(args);
                }
            }
            catch (Exception e)
            {
                Logging.error(this, LogTag.Gui, e.Message);
            }
        }
        private double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            else
            {
                return value;
            }
        }

        private Tuple<Point2d, double> ComputeMonoSample(EyeSample monoSample)
        {
            Point3d basePoint = monoSample.basePoint;
            if (basePoint.x == Double.MinValue || basePoint.y == Double.MinValue || basePoint.z == Double.MinValue)
            {
                return new Tuple<Point2d, double>(new Point2d(0.0, 0.0), 0.0);
            }
            var minDist = TrackingInformation.nearWorkingDistance;
            var maxDist = TrackingInformation.farWorkingDistance;
            var horizontalFOV = TrackingInformation.cameraHorizontalFOV;
            var verticalFOV = TrackingInformation.cameraVerticalFOV;

            // compute distance and size of eye
            var length = Math.Sqrt(basePoint.x * basePoint.x + basePoint.y * basePoint.y + basePoint.z * basePoint.z);
            var distance = Clamp((length - minDist) / (maxDist - minDist), 0.0, 1.0);
            var sizePX = MinEyeSizeRel * this.ActualWidth + (1.0 - distance) * (MaxEyeSizeRel * this.ActualWidth - MinEyeSizeRel * this.ActualWidth);

            // compute horizontal position of eye within tracking box
            var minAngleX = -horizontalFOV * 0.5;
            var maxAngleX = horizontalFOV * 0.5;
            var angleX = Math.Atan2(basePoint.x, basePoint.z);
            var positionX = Clamp((angleX - minAngleX) / (maxAngleX - minAngleX), 0.0, 1.0);

            // compute vertical position of eye within tracking box
            var minAngleY = -verticalFOV * 0.5;
            var maxAngleY = verticalFOV * 0.5;
            var angleY = Math.Atan2(-basePoint.y, basePoint.z);
            var positionY = Clamp((angleY - minAngleY) / (maxAngleY - minAngleY), 0.0, 1.0);

            return new Tuple<Point2d, double>(new Point2d(positionX, positionY), sizePX);
        }

        private bool IsValid(Tuple<Point2d, double> monoSample)
        {
            if (monoSample.Item2 != 0.0)
            {
                return true;
            }
            return false;
        }
        private void UpdateSample(HeadSampleEventArgs args)
        {
            try
            {
                // compute eye box for each eye
                var leftSample = ComputeMonoSample(args.Sample.left);
                var (leftEyePosition, leftEyeSizePX) = leftSample;
                var rightSample = ComputeMonoSample(args.Sample.right);
                var (rightEyePosition, rightEyeSizePX) = rightSample;


                // VISUALIZATION STATES
                // = VALID: NORMAL BLINKING
                // = OLD: BLINKING RECTANGLE AND FIXED CIRCLE IF THE LAST DATA RECEIVED WAS TOO LONG AGO
                // = INVALID: HIDE BOTH GRAPHICS ON INVALID PARAMETERS
                TrackingMonitor.Validity leftEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                TrackingMonitor.Validity rightEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                TrackingMonitor.Validity distanceLabelValidity = TrackingMonitor.Validity.Valid;

                // check if we have a new sample
                if (args.ValidSample && (IsValid(leftSample) || IsValid(rightSample)))
                {
                    // compute distance and distance delta to help the algorithm tracking the other eye if one is lost
                    if (args.Sample.left.basePoint.z != double.MinValue && args.Sample.right.basePoint.z != double.MinValue)
                    {
                        Distance = (args.Sample.left.basePoint.z + args.Sample.right.basePoint.z) / 20.0;
                        DistanceDelta = (args.Sample.left.basePoint.z - args.Sample.right.basePoint.z) / 20.0;
                    }
                    else if (args.Sample.left.basePoint.z != double.MinValue)
                    {
                        Distance = (args.Sample.left.basePoint.z / 10.0) - DistanceDelta;
                    }
                    else if (args.Sample.right.basePoint.z != double.MinValue)
                    {
                        Distance = (args.Sample.right.basePoint.z / 10.0) + DistanceDelta;
                    }

                    // check if left eye position available
                    if (!args.TrackingLeftBase)
                    {
                        // no left eye position available
                        if (args.TrackingRightBase)
                        {
                            // right eye position available
                            // derive left eye position from right eye position
                            leftEyePosition = new Point2d(rightEyePosition.x - LastDistanceEyePositionRel.x, rightEyePosition.y - LastDistanceEyePositionRel.y);
                            leftEyeSizePX = LastRightEyeSizePX;
                        }
                        else
                        {
                            // right eye position not available either
                            // use old left eye position
                            leftEyePosition = LastLeftEyePositionRel;
                            leftEyeSizePX = LastLeftEyeSizePX;
                        }
                    }
                    else
                    {
                        // left eye position available
                        // update timestamp
                        TimestampSinceLastLeftValidData = DateTime.Now;
                    }

                    // check if right eye position available
                    if (!args.TrackingRightBase)
                    {
                        // no right eye position available
                        if (args.TrackingLeftBase)
                        {
                            // left eye position available
                            // derive right eye position from left eye position
                            rightEyePosition = new Point2d(leftEyePosition.x + LastDistanceEyePositionRel.x, leftEyePosition.y + LastDistanceEyePositionRel.y);
                            rightEyeSizePX = LastLeftEyeSizePX;
                        }
                        else
                        {
                            // left eye position not available either
                            // use old right eye position
                            rightEyePosition = LastRightEyePositionRel;
                            rightEyeSizePX = LastRightEyeSizePX;
                        }
                    }
                    else
                    {
                        // right eye position available
                        // update timestamp
                        TimestampSinceLastRightValidData = DateTime.Now;
                    }

                    // check graphical representation/ validity of eyes
                    double newestLeftEye = DateTime.Now.Subtract(TimestampSinceLastLeftValidData).TotalMilliseconds;
                    double newestRightEye = DateTime.Now.Subtract(TimestampSinceLastRightValidData).TotalMilliseconds;

                    // both eyes are old or lost -> hide complete visualization
                    if (newestLeftEye > 400.0 && newestRightEye > 400.0)
                    {
                        leftEyeEllipseValidity = TrackingMonitor.Validity.Invalid;
                        rightEyeEllipseValidity = TrackingMonitor.Validity.Invalid;
                        distanceLabelValidity = TrackingMonitor.Validity.Invalid;
                    }
                    // only right eye is old or lost -> left eye is valid with blinking or fixed circle,
                    // right eye is only a fixed circle, show distance
                    else if (newestRightEye > 400.0)
                    {
                        leftEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                        rightEyeEllipseValidity = TrackingMonitor.Validity.Old;
                        distanceLabelValidity = TrackingMonitor.Validity.Valid;
                    }
                    // only left eye is old or lost -> right eye is valid with blinking or fixed circle,
                    // left eye is only a fixed circle, show distance
                    else if (newestLeftEye > 400.0)
                    {
                        leftEyeEllipseValidity = TrackingMonitor.Validity.Old;
                        rightEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                        distanceLabelValidity = TrackingMonitor.Validity.Valid;
                    }
                    // nothing is old -> both eyes valid with blinking or fixed circle, show distance
                    else
                    {
                        leftEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                        rightEyeEllipseValidity = TrackingMonitor.Validity.Valid;
                        distanceLabelValidity = TrackingMonitor.Validity.Valid;
                    }

                }
                else
                {
                    // no new sample -> hide complete visualization
                    leftEyeEllipseValidity = TrackingMonitor.Validity.Invalid;
                    rightEyeEllipseValidity = TrackingMonitor.Validity.Invalid;
                    distanceLabelValidity = TrackingMonitor.Validity.Invalid;
                }

                // compute radius for blinking rect and fixed circle
                var radiusLeftPX = leftEyeSizePX / 2.0;
                var radiusRightPX = rightEyeSizePX / 2.0;

                var minXLeftPX = radiusLeftPX;
                var minYLeftPX = radiusLeftPX;
                var maxXLeftPX = this.TrackingMonitorUserControl.ActualWidth - radiusLeftPX;
                var maxYLeftPX = this.TrackingMonitorUserControl.ActualHeight - radiusLeftPX;
                var minXRightPX = radiusRightPX;
                var minYRightPX = radiusRightPX;
                var maxXRightPX = this.TrackingMonitorUserControl.ActualWidth - radiusRightPX;
                var maxYRightPX = this.TrackingMonitorUserControl.ActualHeight - radiusRightPX;

                // compute the position of each eye in UI coordinate system
                var leftPositionEyeX = leftEyePosition.x * this.TrackingMonitorUserControl.ActualWidth;
                var leftPositionEyeY = leftEyePosition.y * this.TrackingMonitorUserControl.ActualHeight;
                var rightPositionEyeX = rightEyePosition.x * this.TrackingMonitorUserControl.ActualWidth;
                var rightPositionEyeY = rightEyePosition.y * this.TrackingMonitorUserControl.ActualHeight;

                // start with the left eye, check if the eye is outside the tracking box
                if (leftPositionEyeX < minXLeftPX)
                {
                    // if it is outside in x coordinate, clamp the positions
                    leftPositionEyeX = Clamp(leftPositionEyeX, minXLeftPX, maxXLeftPX);
                    leftPositionEyeY = Clamp(leftPositionEyeY, minYLeftPX, maxYLeftPX);

                    // compute the right eye position
                    // from the vector between left (clamped) and right eye position
                    rightPositionEyeX = leftPositionEyeX + LastDistanceEyePositionPX.x;
                    rightPositionEyeY = leftPositionEyeY + LastDistanceEyePositionPX.y;
                }
                // now checking right eye
                if (rightPositionEyeX > maxXRightPX)
                {
                    // if it is outside in x coordinate, clamp the positions
                    rightPositionEyeX = Clamp(rightPositionEyeX, minXRightPX, maxXRightPX);
                    rightPositionEyeY = Clamp(rightPositionEyeY, minYRightPX, maxYRightPX);

                    // compute the left eye position
                    // from the vector between right (clamped) and left eye position
                    leftPositionEyeX = rightPositionEyeX - LastDistanceEyePositionPX.x;
                    leftPositionEyeY = rightPositionEyeY - LastDistanceEyePositionPX.y;
                }

                // now checking in y-coordinate
                if (leftPositionEyeY < minYLeftPX || rightPositionEyeY < minYRightPX)
                {
                    // if the left eye is more outside then the right eye, compute the right
                    // eye position from the vector between left and right eye position as above
                    if (leftPositionEyeY < rightPositionEyeY)
                    {
                        leftPositionEyeX = Clamp(leftPositionEyeX, minXLeftPX, maxXLeftPX);
                        leftPositionEyeY = Clamp(leftPositionEyeY, minYLeftPX, maxYLeftPX);
                        rightPositionEyeX = leftPositionEyeX + LastDistanceEyePositionPX.x;
                        rightPositionEyeY = leftPositionEyeY + LastDistanceEyePositionPX.y;
                    }
                    // if the right eye is more outside then the left eye, compute the left
                    // eye position from the vector between right and left eye position as above
                    else
                    {
                        rightPositionEyeX = Clamp(rightPositionEyeX, minXRightPX, maxXRightPX);
                        rightPositionEyeY = Clamp(rightPositionEyeY, minYRightPX, maxYRightPX);
                        leftPositionEyeX = rightPositionEyeX - LastDistanceEyePositionPX.x;
                        leftPositionEyeY = rightPositionEyeY - LastDistanceEyePositionPX.y;
                    }
                }
                // now checking max y-coordinate
                if (leftPositionEyeY > maxYLeftPX || rightPositionEyeY > maxYRightPX)
                {
                    // if the left eye is more outside then the right eye, compute the right
                    // eye position from the vector between left and right eye position as above
                    if (leftPositionEyeY > rightPositionEyeY)
                    {
                        leftPositionEyeX = Clamp(leftPositionEyeX, minXLeftPX, maxXLeftPX);
                        leftPositionEyeY = Clamp(leftPositionEyeY, minYLeftPX, maxYLeftPX);
                        rightPositionEyeX = leftPositionEyeX + LastDistanceEyePositionPX.x;
                        rightPositionEyeY = leftPositionEyeY + LastDistanceEyePositionPX.y;
                    }
                    // if the right eye is more outside then the left eye, compute the left
                    // eye position from the vector between right and left eye position as above
                    else
                    {
                        rightPositionEyeX = Clamp(rightPositionEyeX, minXRightPX, maxXRightPX);
                        rightPositionEyeY = Clamp(rightPositionEyeY, minYRightPX, maxYRightPX);
                        leftPositionEyeX = rightPositionEyeX - LastDistanceEyePositionPX.x;
                        leftPositionEyeY = rightPositionEyeY - LastDistanceEyePositionPX.y;
                    }
                }

                // in UI coordinate system, the point (0, 0) is the upper left corner of the box, 
                // but we want the center of the eye be at the coordinates, so move the rect to
                // the left an upper corner
                double tempLeftXPos = leftPositionEyeX - radiusLeftPX;
                double tempRightXPos = rightPositionEyeX - radiusRightPX;

                // set the position and size of the left blinking rect
                LeftBlinkRect.SetValue(Canvas.LeftProperty, tempLeftXPos);
                LeftBlinkRect.SetValue(Canvas.TopProperty, leftPositionEyeY);
                LeftBlinkRect.SetValue(Canvas.WidthProperty, leftEyeSizePX);
                LeftBlinkRotationTransform.Angle = LastAngleEyePosition;
                // set the position and size of the left fixed circle
                LeftEyeEllipse.SetValue(Canvas.LeftProperty, tempLeftXPos);
                LeftEyeEllipse.SetValue(Canvas.TopProperty, leftPositionEyeY - radiusLeftPX);
                LeftEyeEllipse.SetValue(Canvas.WidthProperty, leftEyeSizePX);
                LeftEyeEllipse.SetValue(Canvas.HeightProperty, leftEyeSizePX);

                // set the position and size of the right blinking rect
                RightBlinkRect.SetValue(Canvas.LeftProperty, tempRightXPos);
                RightBlinkRect.SetValue(Canvas.TopProperty, rightPositionEyeY);
                RightBlinkRect.SetValue(Canvas.WidthProperty, rightEyeSizePX);
                RightBlinkRotationTransform.Angle = LastAngleEyePosition;
                // set the position and size of the right fixed circle
                RightEyeEllipse.SetValue(Canvas.LeftProperty, tempRightXPos);
                RightEyeEllipse.SetValue(Canvas.TopProperty, rightPositionEyeY - radiusRightPX);
                RightEyeEllipse.SetValue(Canvas.WidthProperty, rightEyeSizePX);
                RightEyeEllipse.SetValue(Canvas.HeightProperty, rightEyeSizePX);

                // set the distance value in front of the text
                DistanceLabel.Content = $"{Distance:0. cm}";

                // change visualization parameters concerning the state
                if (leftEyeEllipseValidity == TrackingMonitor.Validity.Valid)
                {
                    LeftEyeEllipse.Visibility = Visibility.Visible;
                    LeftEyeEllipse.SetValue(Canvas.OpacityProperty, 1.0);
                    LeftBlinkRect.Visibility = Visibility.Hidden;
                }
                else if (leftEyeEllipseValidity == TrackingMonitor.Validity.Old)
                {
                    LeftEyeEllipse.Visibility = Visibility.Hidden;
                    LeftEyeEllipse.SetValue(Canvas.OpacityProperty, 0.5);
                    LeftBlinkRect.Visibility = Visibility.Visible;
                }
                else
                {
                    LeftEyeEllipse.Visibility = Visibility.Hidden;
                    LeftBlinkRect.Visibility = Visibility.Hidden;
                }

                if (rightEyeEllipseValidity == TrackingMonitor.Validity.Valid)
                {
                    RightEyeEllipse.Visibility = Visibility.Visible;
                    RightEyeEllipse.SetValue(Canvas.OpacityProperty, 1.0);
                    RightBlinkRect.Visibility = Visibility.Hidden;
                }
                else if (rightEyeEllipseValidity == TrackingMonitor.Validity.Old)
                {
                    RightEyeEllipse.Visibility = Visibility.Hidden;
                    RightEyeEllipse.SetValue(Canvas.OpacityProperty, 0.5);
                    RightBlinkRect.Visibility = Visibility.Visible;
                }
                else
                {
                    RightEyeEllipse.Visibility = Visibility.Hidden;
                    RightBlinkRect.Visibility = Visibility.Hidden;
                }

                if (distanceLabelValidity == TrackingMonitor.Validity.Invalid)
                {
                    DistanceLabel.Visibility = Visibility.Hidden;
                }
                else
                {
                    DistanceLabel.Visibility = Visibility.Visible;
                }

                // keep these variables for the next time
                LastLeftEyePositionRel = leftEyePosition;
                LastLeftEyeSizePX = leftEyeSizePX;
                LastRightEyePositionRel = rightEyePosition;
                LastRightEyeSizePX = rightEyeSizePX;
                if (args.TrackingLeftBase && args.TrackingRightBase)
                {
                    // keep these variables to derive eye positions of lost eye
                    LastDistanceEyePositionRel = new Point2d(rightEyePosition.x - leftEyePosition.x, rightEyePosition.y - leftEyePosition.y);
                    LastDistanceEyePositionPX = new Point2d(rightPositionEyeX - leftPositionEyeX, rightPositionEyeY - leftPositionEyeY);
                    LastAngleEyePosition = 180.0 * Math.Atan2(LastDistanceEyePositionRel.y, LastDistanceEyePositionRel.x) / Math.PI;
                }
            }
            catch (Exception e)
            {
                Logging.error(this, LogTag.Gui, e.Message);
            }
        }
    }
}
