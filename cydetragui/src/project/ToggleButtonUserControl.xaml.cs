/*
 * Draws a sliding switch: a knob inside a rounded track, with three looks (disabled,
 * enabled-inactive, enabled-active), each taken from a triple of brush properties. The public
 * Invoked methods may be called from any thread. Off the UI thread they queue work through the
 * dispatcher and return at once, then change state and set the tooltip. The two mouse handlers do
 * not flip the switch; they only raise ToggleSystemEvent with the current state. Until the Loaded
 * handler has measured the geometry, state changes only record flags, and Loaded then replays them
 * without animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace cydetra.gui.project {
    public partial class ToggleButtonUserControl : UserControl {

        public static readonly DependencyProperty ButtonForegroundColorProperty =
            DependencyProperty.Register("ButtonForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonBackgroundColorProperty =
            DependencyProperty.Register("ButtonBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonBorderColorProperty =
            DependencyProperty.Register("ButtonBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        /// <summary>
        /// In this group and the two below, Foreground fills the knob, Background fills the track
        /// (Splint) and Border strokes the track.
        /// </summary>
        public static readonly DependencyProperty ButtonDisableForegroundColorProperty =
            DependencyProperty.Register("ButtonDisableForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonDisableBackgroundColorProperty =
            DependencyProperty.Register("ButtonDisableBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonDisableBorderColorProperty =
            DependencyProperty.Register("ButtonDisableBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledInactiveForegroundColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledInactiveBackgroundColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledInactiveBorderColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledActiveForegroundColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledActiveBackgroundColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledActiveBorderColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        private delegate void ToggleButtonUpdateDelegate();

        /// <summary>
        /// Static, so every instance shares one lock object. Each colour change below is made
        /// inside it, after the state flags are checked again.
        /// </summary>
        private static readonly object _storyboardLock = new object();

        public class ToggleEventArgs : EventArgs {
            /// <summary>
            /// The state at the moment of the click, before the owner acts on it.
            /// </summary>
            public Boolean Active;
        }

        public event EventHandler<ToggleEventArgs> ToggleSystemEvent;
        private Boolean _isActive;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        private void onToggleSystemEvent(Boolean active) {
            ToggleEventArgs eventArgs = new ToggleEventArgs { Active = active };
            this.ToggleSystemEvent?.Invoke(this, eventArgs);
        }

        public SolidColorBrush ButtonForegroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonForegroundColorProperty); }
            set { this.SetValue(ButtonForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonBackgroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonBackgroundColorProperty); }
            set { this.SetValue(ButtonBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonBorderColor {
            get { return (SolidColorBrush)this.GetValue(ButtonBorderColorProperty); }
            set { this.SetValue(ButtonBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableForegroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonDisableForegroundColorProperty); }
            set { this.SetValue(ButtonDisableForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableBackgroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonDisableBackgroundColorProperty); }
            set { this.SetValue(ButtonDisableBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableBorderColor {
            get { return (SolidColorBrush)this.GetValue(ButtonDisableBorderColorProperty); }
            set { this.SetValue(ButtonDisableBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveForegroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledInactiveForegroundColorProperty); }
            set { this.SetValue(ButtonEnabledInactiveForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveBackgroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledInactiveBackgroundColorProperty); }
            set { this.SetValue(ButtonEnabledInactiveBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveBorderColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledInactiveBorderColorProperty); }
            set { this.SetValue(ButtonEnabledInactiveBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveForegroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledActiveForegroundColorProperty); }
            set { this.SetValue(ButtonEnabledActiveForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveBackgroundColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledActiveBackgroundColorProperty); }
            set { this.SetValue(ButtonEnabledActiveBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveBorderColor {
            get { return (SolidColorBrush)this.GetValue(ButtonEnabledActiveBorderColorProperty); }
            set { this.SetValue(ButtonEnabledActiveBorderColorProperty, value); }
        }

        /// <summary>
        /// When called off the UI thread, the dispatcher sets the tooltip later, so this method
        /// returns before the tooltip takes effect.
        /// </summary>
        public void setToolTipInvoke(String toolTip) {
            if (!base.Dispatcher.CheckAccess()) {            
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ToggleButtonUpdateDelegate)(() => {
                    setToolTip(toolTip);
                }));
            } else {
                setToolTip(toolTip);
            } 
        }

        private void setToolTip(String toolTip) {
            // A non-empty tip is also shown while the control is disabled, and an empty string
            // removes it. A null string takes this first branch, since it is not equal to
            // String.Empty.
            if (toolTip != String.Empty) {
                ToolTipService.SetShowOnDisabled(Knob, true);
                ToolTipService.SetShowOnDisabled(Splint, true); 
                Knob.ToolTip = toolTip;
                Splint.ToolTip = toolTip;
            } else {
                ToolTipService.SetShowOnDisabled(Knob, false);
                ToolTipService.SetShowOnDisabled(Splint, false);
                Knob.ToolTip = null;
                Splint.ToolTip = null;
            }
        }

        /// <summary>
        /// The state change runs before the tooltip update, and both go in one dispatcher call when
        /// the work is marshalled.
        /// </summary>
        public void activateInvoked(String toolTip, Boolean animation = true) {
            if (!base.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ToggleButtonUpdateDelegate)(() => {
                    activate(animation); setToolTip(toolTip);
                }));
            } else {
                activate(animation); setToolTip(toolTip);
            }
        }

        /// <summary>
        /// Enabling happens before the early return, so calling this on an already-active control
        /// still leaves it enabled.
        /// </summary>
        private void activate(Boolean animation = true) {
            this.IsEnabled = true;
            if (this._isActive) { return; }
            this._isActive = true;

            // Before Loaded the knob positions are unknown, so only the flags are recorded;
            // onUserControlLoaded replays them.
            if (!_initized) { return; }

            if (animation) {
                _movementStoryboard.Stop(this);
                _movementStoryboard.Children.Clear();

                Double left = (Double)Knob.GetValue(Canvas.LeftProperty);
                // Canvas.Left is NaN while the knob has never been positioned, which also counts
                // as not at the right. If the knob already sits at the right edge, nothing further
                // runs and the colours stay as they are. The movement always starts from
                // _leftPosition, not from the knob's current offset.
                if (left != _rightPosition) {
                    DoubleAnimation movement = new DoubleAnimation(_leftPosition, _rightPosition, _movementDuration);
                    _movementStoryboard.Children.Add(movement);
                    Storyboard.SetTargetProperty(movement, new PropertyPath(Window.LeftProperty));
                    Storyboard.SetTargetName(movement, Knob.Name);
                    // The previous completion handler is detached before a new one is stored, so
                    // only the latest transition's handler runs when the storyboard finishes.
                    _movementStoryboard.Completed -= _movementCompleted;
                    _movementCompleted =
                        new EventHandler((Object o, EventArgs s) => {
                            lock (_storyboardLock) {
                                // The state is checked again at completion. If another call
                                // changed it during the 100 ms movement, the active colours are
                                // not painted over the newer state.
                                if (this.IsEnabled && this._isActive) {
                                    this.Knob.Fill = this.ButtonEnabledActiveForegroundColor;
                                    this.Splint.Fill = this.ButtonEnabledActiveBackgroundColor;
                                    this.Splint.Stroke = this.ButtonEnabledActiveBorderColor;
                                }
                            }
                        });
                    _movementStoryboard.Completed += _movementCompleted;
                    // Begun as controllable, so the next transition can stop it through this same
                    // control.
                    _movementStoryboard.Begin(this, true);
                    return;
                }
            } else {
                lock (_storyboardLock) {
                    if (this.IsEnabled && this._isActive) {
                        Canvas.SetLeft(Knob, _rightPosition);
                        this.Knob.Fill = this.ButtonEnabledActiveForegroundColor;
                        this.Splint.Fill = this.ButtonEnabledActiveBackgroundColor;
                        this.Splint.Stroke = this.ButtonEnabledActiveBorderColor;
                    }
                }
            }
        }

        public void deactivateInvoked(String toolTip, Boolean animation = true) {
            if (!base.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ToggleButtonUpdateDelegate)(() => {
                    deactivate(animation); setToolTip(toolTip);
                }));
            } else {
                deactivate(animation); setToolTip(toolTip);
            }
        }

        private void deactivate(Boolean animation = true) {
            // A disabled control passes this check, so deactivating one also enables it and makes
            // it inactive.
            if (this.IsEnabled && !this._isActive) { return; }
            this.IsEnabled = true;
            this._isActive = false;

            if (!_initized) { return; }

            // Any running movement is stopped and cleared first, on both the animated and
            // non-animated paths, so an earlier slide does not keep moving the knob.
            _movementStoryboard.Stop(this);
            _movementStoryboard.Children.Clear();

            if (animation) {                
                Double left = (Double)Knob.GetValue(Canvas.LeftProperty);
                // A knob that was never positioned only gets the inactive colours, without
                // movement.
                if (Double.IsNaN(left)) {
                    left = _leftPosition;
                    lock (_storyboardLock) {
                        if (this.IsEnabled && !this._isActive) {
                            this.Knob.Fill = this.ButtonEnabledInactiveForegroundColor;
                            this.Splint.Fill = this.ButtonEnabledInactiveBackgroundColor;
                            this.Splint.Stroke = this.ButtonEnabledInactiveBorderColor;
                        }
                    }
                } else if (left != _leftPosition) {
                    // Runs only when the knob is away from the left edge, and always starts from
                    // the right position. A knob already at the left keeps its current colours.
                    DoubleAnimation movement = new DoubleAnimation(_rightPosition, _leftPosition, _movementDuration);
                    _movementStoryboard.Children.Add(movement);
                    Storyboard.SetTargetProperty(movement, new PropertyPath(Window.LeftProperty));
                    Storyboard.SetTargetName(movement, Knob.Name);
                    _movementStoryboard.Completed -= _movementCompleted;
                    _movementCompleted =
                        new EventHandler((Object o, EventArgs s) => {
                            lock (_storyboardLock) {
                                if (this.IsEnabled && !this._isActive) {
                                    this.Knob.Fill = this.ButtonEnabledInactiveForegroundColor;
                                    this.Splint.Fill = this.ButtonEnabledInactiveBackgroundColor;
                                    this.Splint.Stroke = this.ButtonEnabledInactiveBorderColor;
                                }
                            }
                        });
                    _movementStoryboard.Completed += _movementCompleted;
                    _movementStoryboard.Begin(this, true);
                    return;
                }
            } else {
                lock (_storyboardLock) {
                    if (this.IsEnabled && !this._isActive) {
                        Canvas.SetLeft(Knob, _leftPosition);
                        this.Knob.Fill = this.ButtonEnabledInactiveForegroundColor;
                        this.Splint.Fill = this.ButtonEnabledInactiveBackgroundColor;
                        this.Splint.Stroke = this.ButtonEnabledInactiveBorderColor;
                    }
                }
            }
        }

        public void disableInvoked(String toolTip, Boolean animation = true) {
            if (!base.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ToggleButtonUpdateDelegate)(() => {
                    disable(animation); setToolTip(toolTip);
                }));
            } else {
                disable(animation); setToolTip(toolTip);
            }
        }

        private void disable(Boolean animation = true) {
            // A second disable does nothing. IsEnabled is cleared before the checks below, and the
            // completion handlers test it.
            if (!this.IsEnabled) { return; }
            this.IsEnabled = false;

            if (!_initized) { return; }

            _movementStoryboard.Stop(this);
            _movementStoryboard.Children.Clear();

            if (animation) {
                // An active knob slides back to the left. _isActive is cleared before Begin so
                // that the disabled-and-inactive check in the completion handler passes.
                if (this._isActive) {
                    DoubleAnimation movement = new DoubleAnimation(_rightPosition, _leftPosition, _movementDuration);
                    _movementStoryboard.Children.Add(movement);
                    Storyboard.SetTargetProperty(movement, new PropertyPath(Window.LeftProperty));
                    Storyboard.SetTargetName(movement, Knob.Name);
                    _movementStoryboard.Completed -= _movementCompleted;
                    _movementCompleted =
                        new EventHandler((Object o, EventArgs s) => {
                            lock (_storyboardLock) {
                                if (!this.IsEnabled && !this._isActive) {
                                    this.Knob.Fill = this.ButtonDisableForegroundColor;
                                    this.Splint.Fill = this.ButtonDisableBackgroundColor;
                                    this.Splint.Stroke = this.ButtonDisableBorderColor;
                                }
                            }
                        });
                    _movementStoryboard.Completed += _movementCompleted;
                    this._isActive = false;
                    _movementStoryboard.Begin(this, true);
                    return;
                } else {
                    lock (_storyboardLock) {
                        // An inactive knob takes the disabled colours at once, without moving.
                        if (!this.IsEnabled) {
                            this._isActive = false;
                            this.Knob.Fill = this.ButtonDisableForegroundColor;
                            this.Splint.Fill = this.ButtonDisableBackgroundColor;
                            this.Splint.Stroke = this.ButtonDisableBorderColor;
                        }
                    }
                }                
            } else {
                lock (_storyboardLock) {
                    if (!this.IsEnabled) {
                        this._isActive = false;
                        Canvas.SetLeft(Knob, _leftPosition);
                        this.Knob.Fill = this.ButtonDisableForegroundColor;
                        this.Splint.Fill = this.ButtonDisableBackgroundColor;
                        this.Splint.Stroke = this.ButtonDisableBorderColor;
                    }
                }
            }
        }

        public void enableInvoked() {
            if (!base.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ToggleButtonUpdateDelegate)(() => {
                    enable();
                }));
            } else {
                enable();
            }
        }

        /// <summary>
        /// Enabling shows the inactive colours and leaves _isActive and the knob position
        /// untouched. Since it has no _initized check, it also paints before Loaded.
        /// </summary>
        private void enable() {
            if (this.IsEnabled) { return; }

            lock (_storyboardLock) {
                this.IsEnabled = true;
                this.Knob.Fill = this.ButtonEnabledInactiveForegroundColor;
                this.Splint.Fill = this.ButtonEnabledInactiveBackgroundColor;
                this.Splint.Stroke = this.ButtonEnabledInactiveBorderColor;
            }
        }

        /// <summary>
        /// Knob offsets along Canvas.Left for the off and on ends, computed by onUserControlLoaded.
        /// </summary>
        double _leftPosition     = 0;
        double _rightPosition    = 0;
        Duration _movementDuration = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// One storyboard per control, stopped, cleared and refilled for every animated transition.
        /// </summary>
        Storyboard _movementStoryboard = new Storyboard();
        EventHandler _movementCompleted;

        /// <summary>
        /// Starts disabled and inactive. onUserControlLoaded draws that state unless an earlier
        /// call changed the flags.
        /// </summary>
        public ToggleButtonUserControl() {
            this.InitializeComponent();
            this._isActive = false;
            this.IsEnabled = false;
        }

        /// <summary>
        /// The control does not change its own state on a click; the subscriber decides and calls
        /// back.
        /// </summary>
        private void onSplintMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            onToggleSystemEvent(this._isActive);
        }
        private void onKnobMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            onToggleSystemEvent(this._isActive);
        }

        private void onUserControlLoaded(object sender, RoutedEventArgs e) {
            // The knob becomes a square that fits the height minus its margins, clamped at zero.
            // The track fills the control with a corner radius of half the height, which rounds
            // its ends. For example, width 60, height 24 and margins of 2 give a 20 by 20 knob and
            // _rightPosition = 60 - 20 - 4 = 36.
            this.Knob.Width = Math.Max(0, this.ActualHeight - Knob.Margin.Left * 2);
            this.Knob.Height = Math.Max(0, this.ActualHeight - Knob.Margin.Top * 2);
            Splint.Width    = ActualWidth;
            Splint.Height   = ActualHeight;
            Splint.RadiusX = ActualHeight / 2;
            Splint.RadiusY = ActualHeight / 2;
            _leftPosition   = 0;
            _rightPosition  = ActualWidth - Knob.Width - Knob.Margin.Left * 2;

            // Set before the replay so that activate, deactivate and disable get past their
            // _initized checks.
            _initized = true;

            // Each branch first sets the flags to a state that the target method's early-return
            // guard lets through, then calls it without animation. For enabled-active, clearing
            // both flags makes activate set them again and place the knob at the right.
            if (this.IsEnabled && this._isActive) {
                this._isActive = false;
                this.IsEnabled = false;
                activate(false);
                return;
            } else if (this.IsEnabled && !this._isActive) {
                this._isActive = false;
                this.IsEnabled = false;
                deactivate(false);
                return;
            } else {
                this._isActive = false;
                this.IsEnabled = true;
                disable(false);
                return;
            }
        }

        /// <summary>
        /// False until Loaded has computed the knob positions and sizes.
        /// </summary>
        private Boolean _initized;
    }
}
