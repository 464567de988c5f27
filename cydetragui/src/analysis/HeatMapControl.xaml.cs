/*
 * Shows a heat map of many recordings over a stimulus. The map is computed on a grid that is
 * larger than the control by a margin on every side. The image holding it is shifted back by that
 * margin, so control pixel (0, 0) lands on grid pixel (toleranceX, toleranceY). Recordings are
 * registered with addParticipant, fed points with addParticipantDataPoint and toggled with
 * selectRecording. Each setTime or setTimeInterval hands all data sets to HeatMapAsyncAccess,
 * whose result updateUI writes into the bitmap.
 */
using core.analysis;
using core.project;
using core.util;
using core.vecmath;
using cydetra.gui.stimulus;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace cydetra.gui.analysis {
	public partial class HeatMapControl : BaseContentElement {
        private int _width;
		private int _heigth;
        private int _toleranceX;
        private int _toleranceY;
		private HeatMapAsyncAccess _heatmap;

        Dictionary<int, HeatMapAsyncAccess.DataSet> _dataSets = new Dictionary<int, HeatMapAsyncAccess.DataSet>(); 

		private const double MAXIMAL_OPACITY = 0.85;
		private const double RATIO_KERNELSIZE_TO_HIGTH = 0.05; 
		private const double RATIO_ADDITIONAL_OVERLAP_TOLERANCE = 0.1; 

		private Image 	 			_image;
		private WriteableBitmap 	_bitmapSource;
		
		public HeatMapControl( int pxWidth, int pxHeigth ) {
            Assert.assert ( true, "RATIO_KERNELSIZE_TO_HIGTH" );
            Assert.assert ( true, "RATIO_ADDITIONAL_OVERLAP_TOLERANCE" );
			Width  = pxWidth;
			Height = pxHeigth;
			IsHitTestVisible = false; // disable dependency property inherited from UIElement

			InitializeComponent();
            
			// The margin is 15 % of each side: a 1920 x 1080 control gets toleranceX 288 and
			// toleranceY 162, making the grid 2496 x 1404. The kernel is 5 % of the height, 1080 *
			// 0.05 = 54, which is bumped to the odd size 55.
			double ratioTolerance = RATIO_ADDITIONAL_OVERLAP_TOLERANCE + 0.05;
			int kernelSizeX = (int)(pxHeigth*RATIO_KERNELSIZE_TO_HIGTH);
			kernelSizeX = (kernelSizeX % 2 == 0) ? kernelSizeX + 1 : kernelSizeX;

			_toleranceX = (int)(ratioTolerance * pxWidth); 
            _toleranceY = (int)(ratioTolerance * pxHeigth); 

			_width  = pxWidth + 2 * _toleranceX;
			_heigth = pxHeigth + 2 * _toleranceY; // compensate

			_heatmap = new HeatMapAsyncAccess(_width, _heigth, kernelSizeX);

			// Setup Bitmap
			_image = new Image();
			_image.Width = _width;
			this.canvas.Children.Add(_image);
			Canvas.SetLeft(_image, -_toleranceX);
			Canvas.SetTop(_image, -_toleranceY);

			// Setup buffer to directly write to image source
			_bitmapSource = new WriteableBitmap(_width, _heigth, 96, 96, PixelFormats.Bgra32, null);
			_image.Source = _bitmapSource;
		}


        public void addParticipant( int id ) {
			HeatMapAsyncAccess.DataSet data = new HeatMapAsyncAccess.DataSet();
            data.recordID = id;
            data.isActive = true;
            // Dictionary.Add throws if the id is already registered.
            _dataSets.Add( id, data );
		}


		public void addParticipantDataPoint( int id, HeatMapAsyncAccess.DataPoint dataPt ) {
			// Points arrive in control coordinates and are moved into grid coordinates. Points
			// outside the padded grid or with a negative time are skipped. A point for an id never
			// passed to addParticipant is dropped, because the lookup's exception is caught.
			dataPt.position.x += _toleranceX;
			dataPt.position.y += _toleranceY;
			if (0 <= dataPt.position.x && dataPt.position.x < _width &&
				0 <= dataPt.position.y && dataPt.position.y < _heigth &&
				System.TimeSpan.Zero <= dataPt.timePoint) {
                    try {
				        _dataSets[id].data.Add( dataPt );
                    } catch {
                    }
			}
		}

		public override void selectRecording(Recording recording, bool selected) {
            Assert.assert(_dataSets.ContainsKey(recording.id), "dataset.contains( Recordings ID )");
            // Only the flag changes; the map reflects it when setTimeInterval next passes the data
            // sets to computeDatasetsAsync.
            _dataSets[recording.id].isActive = selected;
		}

        public override void setTime( TimeSpan timeStop ) {
            setTimeInterval( TimeSpan.Zero, timeStop );
		}

		public override void setTimeInterval( TimeSpan timeStart, TimeSpan timeStop ) {
			_heatmap.requestUpdateInterval( timeStart, timeStop );
            _heatmap.computeDatasetsAsync( _dataSets.Values, MAXIMAL_OPACITY, updateUI ).ConfigureAwait(true);
		}

		// Writes the computed ARGB field into the bitmap shown by _image; runs on the UI thread.
		private void updateUI( int[] colorField ) {
			// The stride is four bytes per Bgra32 pixel, for example 2496 * 4 = 9984 bytes per
			// row, and colorField must hold _width * _heigth values.
			_bitmapSource.WritePixels( new Int32Rect( 0, 0, _width, _heigth ), colorField, _width * 4, 0 );
		}

		// -- BaseContentElement ---------------------------------------------------------

        public override void setScale( double newWidth, double newHeight, double scaleX, double scaleY ) {
            this.Width = newWidth; 
            this.Height= newHeight;
            this.LayoutTransform = new ScaleTransform( scaleX, scaleY );
        }

        public override void setWidth( double newWidth, double scaleX ) {
            this.Width = newWidth * scaleX;
        }

        public override void setHeight( double newHeight, double scaleY ) {
            this.Height = newHeight * scaleY;
        }

        public override bool isEnabled => false;
        public override void enable() { }
        public override void disable() { }
	}
}
