/*
 * Wraps a MediaElement as a stimulus item whose playback follows a small state machine. Loading a
 * file that exists gives Paused, while an empty or missing path gives NoSource and a black
 * background. After that, play, pause, toggle and the seek methods act only when a source is
 * present. Reaching the end of the media drops back to Paused, and the next play restarts from
 * zero. Enabling lifts the parent to the top of its panel's z-order, and disabling restores it.
 */
using core.vecmath;
using cydetra.gui.design;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DPoint = System.Drawing.Point;
using DRect = System.Drawing.Rectangle;

namespace cydetra.gui.stimulus {
	public partial class VideoElement : BaseContentElement {
		public override bool isEnabled => _isEnabled;
		public override bool isAnimated => _state != State.NoSource;
		public override bool isAnimationPlaying => _state == State.Playing;
		public int width => videoPlayer.NaturalVideoWidth;
		public int height => videoPlayer.NaturalVideoHeight;
		/// <summary>
		/// NoSource blocks all seeking and playback, while Playing and Paused alternate through
		/// play, pause and the end-of-media handler.
		/// </summary>
		public enum State { NoSource, Playing, Paused, };
		private State _state = State.NoSource;

		private bool _isEnabled = false;
		/// <summary> If the position of the MediaElement is within this margin of the end, playing restarts from the beginning </summary>
		private static readonly TimeSpan RESET_EPSILON = TimeSpan.FromMilliseconds(10);

		public VideoElement(string videoPath) {
			InitializeComponent();
			loadVideo(videoPath);
		}

		public void loadVideo(string videoPath) {
			if(!string.IsNullOrEmpty(videoPath) && System.IO.File.Exists(videoPath)) {
				Uri videoUri = new(System.IO.Path.GetFullPath(videoPath));
				videoPlayer.Source = videoUri;
				videoPlayer.Position = TimeSpan.Zero;

				_state = State.Paused;
			} else {
				_state = State.NoSource;
				this.Background = Brushes.Black;
			}
		}

		public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY) {
		}

		public override void setWidth(double newWidth, double scaleX) {
		}

		public override void setHeight(double newHeight, double scaleY) {
		}

		public override void setTime(TimeSpan timespan) {
			if(_state != State.NoSource) {
				videoPlayer.Position = timespan;
			}
		}

		/// <summary>
		/// Only the stop time is used, so the frame shown is the one at the end of the interval.
		/// </summary>
		public override void setTimeInterval(TimeSpan start, TimeSpan stop) {
			if(_state != State.NoSource) {
				videoPlayer.Position = stop;
			}
		}

		public override void play(TimeSpan? timespan = null) {
			if(_state == State.Paused) {
				if(timespan.HasValue) {
					videoPlayer.Position = timespan.Value;
				}
				// Reset the video if it has ended.
				if(videoPlayer.NaturalDuration <= videoPlayer.Position + RESET_EPSILON) {
					videoPlayer.Position = TimeSpan.Zero;
				}

				_state = State.Playing;
				// MediaElement accepts Play and Pause from code only when LoadedBehavior is
				// Manual.
				videoPlayer.LoadedBehavior = MediaState.Manual;
				videoPlayer.Play();
			}
		}

		public override void pause(TimeSpan? timespan = null) {
			if(_state != State.NoSource) {
				videoPlayer.LoadedBehavior = MediaState.Manual;
				videoPlayer.Pause();
				_state = State.Paused;
				if(timespan.HasValue) {
					videoPlayer.Position = timespan.Value;
				}
			}
		}

		public override void togglePlayPause() {
			switch(_state) {
			case State.Playing: pause(); break;
			case State.Paused: play(); break;
			}
		}

		public override void enable() {
			_isEnabled = true;
			parent.setZIndexInPanel(int.MaxValue);
		}

		public override void disable() {
			parent.resetZIndexInPanel();
			_isEnabled = false;
		}

		private void onMediaEnded(object sender, RoutedEventArgs e) {
			// Back in Paused, the next play call passes the end-of-media check and rewinds to
			// zero.
			_state = State.Paused;
		}
	}
}
