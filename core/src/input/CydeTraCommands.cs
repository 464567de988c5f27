/*
 * Holds the application's routed commands in one static registry and wires each command exposed
 * through a property to a single window. Most commands forward to UIResources through
 * expression-bodied properties. The rest are private read-only fields, built once in the static
 * constructor from names computed at run time. registerDefaultEventHandlersWithRoot binds each
 * command on the window with two handlers: canAlwaysExecute, which keeps it enabled there, and
 * executedEventHandler, which writes the command name and the handling element's name into
 * ApplicationEngine.instance.currentNotification. WPF routes command events upward from the
 * target, so bindings on lower elements are reached before the window's.
 */
using core.engine;
using System.Windows;
using System.Windows.Input;

namespace core.input
{
    /// <summary>
    /// All members are static, so one RoutedCommand object identifies each command wherever it is
    /// bound or invoked, and every window that registers these commands shares the same instances.
    /// </summary>
    public class CydeTraCommands
    {
        /// <summary>
        /// Properties that forward to UIResources are expression-bodied, so each read asks
        /// UIResources at that moment instead of holding a field here. A binding uses whatever
        /// object the property returned when registerDefaultEventHandlersWithRoot ran.
        /// </summary>
        public static RoutedUICommand open => UIResources.openCommand;

        /// <summary>
        /// Private backing fields like this one are static and readonly, so only the static
        /// constructor can set them, and the public getter returns that same instance for the life
        /// of the process.
        /// </summary>
        private static readonly RoutedUICommand closeCommand;
        public static RoutedUICommand close => closeCommand;

        public static RoutedUICommand save => UIResources.saveCommand;

        /// <summary>
        /// toggleEnabled1 and toggleEnabled2 are plain RoutedCommand objects, which carry a name
        /// but no display text, unlike close, the only command built here as a RoutedUICommand.
        /// </summary>
        private static readonly RoutedCommand toggleEnabled1Command;
        public static RoutedCommand toggleEnabled1 => toggleEnabled1Command;
        private static readonly RoutedCommand toggleEnabled2Command;
        public static RoutedCommand toggleEnabled2 => toggleEnabled2Command;

        
        // Edit
        public static RoutedUICommand find => UIResources.findCommand;

        // Focus
        public static RoutedUICommand selectAll => UIResources.selectAllCommand;
        private static readonly RoutedCommand clearFocusCommand;
        public static RoutedCommand clearFocus => clearFocusCommand;

        // Edit
        public static RoutedUICommand copy => UIResources.copyCommand;
        public static RoutedUICommand paste => UIResources.pasteCommand;
        public static RoutedUICommand insert => UIResources.insertCommand;
        public static RoutedUICommand delete => UIResources.deleteCommand;
        public static RoutedUICommand undo => UIResources.undoCommand;
        public static RoutedUICommand redo => UIResources.redoCommand;

        // Move and Focus
        private static readonly RoutedCommand moveByMouseCommand;
        public static RoutedCommand moveByMouse => moveByMouseCommand;
        public static RoutedUICommand moveUp => UIResources.moveUpCommand;
        public static RoutedUICommand moveDown => UIResources.moveDownCommand;
        public static RoutedUICommand moveLeft => UIResources.moveLeftCommand;
        public static RoutedUICommand moveRight => UIResources.moveRightCommand;

        // Move Focus, and Scroll if necessary
        public static RoutedUICommand moveFocusUp => UIResources.moveFocusUpAndScrollIfNecessaryCommand;
        public static RoutedUICommand moveFocusDown => UIResources.moveFocusDownAndScrollIfNecessaryCommand;
        public static RoutedUICommand moveFocusLeft => UIResources.moveFocusLeftAndScrollIfNecessaryCommand;
        public static RoutedUICommand moveFocusRight => UIResources.moveFocusRightAndScrollIfNecessaryCommand;

        public static RoutedUICommand moveToPrev => UIResources.moveToPrevCommand;
        public static RoutedUICommand moveToNext => UIResources.moveToNextCommand;
        /// <summary>
        /// The Ctrl variants are separate RoutedCommand instances, so WPF treats them as commands
        /// distinct from moveToPrev and moveToNext; a binding for one never receives the other.
        /// </summary>
        private static readonly RoutedCommand moveToPrevCtrlCommand;
        public static RoutedCommand moveToPrevCtrl=> moveToPrevCtrlCommand;
        private static readonly RoutedCommand moveToNextCtrlCommand;
        public static RoutedCommand moveToNextCtrl => moveToNextCtrlCommand;
        public static RoutedUICommand moveToHome => UIResources.moveToHomeCommand;
        public static RoutedUICommand moveToEnd => UIResources.moveToEndCommand;

        public static RoutedUICommand zoomIn => UIResources.zoomInCommand;
        public static RoutedUICommand zoomOut => UIResources.zoomOutCommand;
        /// <summary>
        /// Stimuli, calibrations and randomizers each get their own select and addNew command, so a
        /// binding can tell the three kinds apart by command identity alone.
        /// </summary>
        private static readonly RoutedCommand selectStimuliCommand;
        public static RoutedCommand selectStimuli => selectStimuliCommand;
        private static readonly RoutedCommand selectCalibrationsCommand;
        public static RoutedCommand selectCalibrations => selectCalibrationsCommand;
        private static readonly RoutedCommand selectRandomizersCommand;
        public static RoutedCommand selectRandomizers =>  selectRandomizersCommand;
        private static readonly RoutedCommand resetViewCommand;
        public static RoutedCommand resetView => resetViewCommand;
        private static readonly RoutedCommand addNewStimulusCommand;
        public static RoutedCommand addNewStimulus =>addNewStimulusCommand;
        private static readonly RoutedCommand addNewCalibrationCommand;
        public static RoutedCommand addNewCalibration => addNewCalibrationCommand;
        private static readonly RoutedCommand addNewRandomizerCommand;
        public static RoutedCommand addNewRandomizer => addNewRandomizerCommand;
        private static readonly RoutedCommand enterCommand;
        public static RoutedCommand enter => enterCommand;
        /// <summary>
        /// Browse, page and tab commands all forward to UIResources, so the object each one maps to
        /// is decided there, not in this class.
        /// </summary>
        public static RoutedUICommand browseForward => UIResources.browseForwardCommand;
        public static RoutedUICommand browseBack => UIResources.browseBackCommand;
        public static RoutedUICommand nextPage => UIResources.nextPageCommand;
        public static RoutedUICommand previousPage => UIResources.previousPageCommand;
        public static RoutedUICommand tabForward => UIResources.tabForwardCommand;
        public static RoutedUICommand tabBackward => UIResources.tabBackwardCommand;

        // for media speed control
        public static RoutedUICommand play => UIResources.playCommand;
        public static RoutedUICommand pause => UIResources.pauseCommand;
        public static RoutedUICommand stop => UIResources.stopCommand;
        public static RoutedUICommand togglePlayPause => UIResources.togglePlayPauseCommand;

        public static RoutedUICommand fastForward => UIResources.fastForwardCommand;
        public static RoutedUICommand rewind => UIResources.rewindCommand;

        // Preview panel
        public static RoutedCommand togglePreviewEnabled;
        public static RoutedCommand toggleThumbnailEnabled;
        public static RoutedCommand toggleNodeEnabled;



        /// <summary>
        /// CanExecute handler shared by every binding added in
        /// registerDefaultEventHandlersWithRoot. Setting CanExecute to true unconditionally means
        /// that whenever the query reaches the window, the command reports as enabled, so controls
        /// bound to these commands are not disabled by the window's bindings.
        /// </summary>
        public static void canAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Runs once, before the first access to any static member, so every private command field
        /// is set before a getter or registerDefaultEventHandlersWithRoot can read it. Each name is
        /// the string result of a Module1 call, given an integer formed by XOR-ing a constant with
        /// a value from state.ctc. Keep each constant together with its call and its ctc arguments
        /// when editing.
        /// </summary>
        static CydeTraCommands()
        {
            // This one state object is queried by every line below, in the order written.
            RandomState state = new RandomState(565711811u);

            // The RoutedUICommand constructor takes display text, then name, then owner type, so
            // close needs two strings from two separate calls. Passing typeof(CydeTraCommands) as
            // owner ties every command built here to this class.
            closeCommand = new RoutedUICommand(Module1.wa<string>(1358342568 ^ (int)state.ctc(0, 2156198797u)), Module1.we<string>(357992804 ^ (int)state.ctc(4, 723113715u)), typeof(CydeTraCommands));
            // The remaining commands are RoutedCommand objects that take only a name and the owner
            // type. That name is what executedEventHandler reads back and places in the
            // notification.
            clearFocusCommand = new RoutedCommand(Module1.wa<string>(638552004 ^ (int)state.ctc(2, 3201009133u)), typeof(CydeTraCommands));
            toggleEnabled1Command = new RoutedCommand(Module1.wg<string>(835536158 ^ (int)state.ctc(4, 3416920214u)), typeof(CydeTraCommands));
            toggleEnabled2Command = new RoutedCommand(Module1.wd<string>(197800981 ^ (int)state.ctc(2, 1097932453u)), typeof(CydeTraCommands));
            resetViewCommand = new RoutedCommand(Module1.wh<string>(178283529 ^ (int)state.ctc(8, 1125822713u)), typeof(CydeTraCommands));
            moveByMouseCommand = new RoutedCommand(Module1.vz<string>(-1707925579 ^ (int)state.ctc(2, 90891211u)), typeof(CydeTraCommands));
            enterCommand = new RoutedCommand(Module1.vz<string>(1601749139 ^ (int)state.ctc(8, 3762951982u)), typeof(CydeTraCommands));
            moveToPrevCtrlCommand = new RoutedCommand(Module1.we<string>(-1234609879 ^ (int)state.ctc(10, 2212995249u)), typeof(CydeTraCommands));
            moveToNextCtrlCommand = new RoutedCommand(Module1.vy<string>(1707236487 ^ (int)state.ctc(4, 2788913413u)), typeof(CydeTraCommands));
            selectStimuliCommand = new RoutedCommand(Module1.wc<string>(402487403 ^ (int)state.ctc(4, 3133696569u)), typeof(CydeTraCommands));
            selectCalibrationsCommand = new RoutedCommand(Module1.vy<string>(-296353010 ^ (int)state.ctc(1, 1132596532u)), typeof(CydeTraCommands));
            selectRandomizersCommand = new RoutedCommand(Module1.we<string>(-75273678 ^ (int)state.ctc(1, 2835970348u)), typeof(CydeTraCommands));
            addNewStimulusCommand = new RoutedCommand(Module1.we<string>(1152725287 ^ (int)state.ctc(4, 3487271393u)), typeof(CydeTraCommands));
            addNewCalibrationCommand = new RoutedCommand(Module1.wh<string>(-1943234708 ^ (int)state.ctc(4, 333464070u)), typeof(CydeTraCommands));
            addNewRandomizerCommand = new RoutedCommand(Module1.wd<string>(-2139177787 ^ (int)state.ctc(6, 1919127131u)), typeof(CydeTraCommands));
        }

        
        /// <summary>
        /// Executed handler shared by every binding in registerDefaultEventHandlersWithRoot, so it
        /// does no command-specific work and only reports which command ran and where. Both casts
        /// depend on how it is registered. e.Command is a RoutedCommand or a RoutedUICommand, which
        /// derives from it. sender is the Window that was passed in, which is a FrameworkElement.
        /// Attaching this handler to an element that is not a FrameworkElement would throw
        /// InvalidCastException.
        /// </summary>
        private static void executedEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
                // A separate RandomState with its own seed supplies the three fixed pieces of the
                // message below, in the order the calls are written.
                RandomState state = new RandomState(3872889074u);
                
                string s = ((RoutedCommand)e.Command).Name;
                    
                // Because the bindings sit on the root window, this is the window's Name rather
                // than the name of the control that raised the command.
                string s1 = ((FrameworkElement)sender).Name;
					
				// The message joins five parts in a fixed order: a piece, the command name, a
				// piece, the element name, and a piece. string.Concat turns any null entry into an
				// empty string, so a missing name still yields a message instead of throwing.
				core.engine.ApplicationEngine.instance.currentNotification = string.Concat(new string[]{Module1.vz<string>(1807103863 ^ (int)state.ctc(5, 2183298887u)), s, Module1.vz<string>(1674699782 ^ (int)state.ctc(1, 2217824248u)), s1, Module1.vy<string>(1748902769 ^ (int)state.ctc(4, 2715255847u))});
		}
        
     
        
	
		/// <summary>
		/// Adds one CommandBinding to root for each of the 51 commands exposed through this class's
		/// properties, all using the same two handlers. Since routed commands bubble from their
		/// target up to the window, these bindings handle any of these commands that no lower
		/// element handled first. Nothing here prevents a second call on the same window, which
		/// would add a second full set of bindings.
		/// </summary>
		public static void registerDefaultEventHandlersWithRoot(Window root) 
		{
			// Each binding gets new delegate wrappers around the same two static methods. Each
			// command appears only once in this list, so the order of the Add calls does not
			// decide which binding runs.
			root.CommandBindings.Add(new CommandBinding(open, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(browseForward, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(browseBack, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToPrev, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToNext, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToPrevCtrl, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToNextCtrl, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToHome, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveToEnd, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveUp, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveDown, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveLeft, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveRight, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveByMouse, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveFocusUp, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveFocusDown, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveFocusLeft, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(moveFocusRight, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(zoomIn, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(zoomOut, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(resetView, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(selectStimuli, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(selectCalibrations, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(selectRandomizers, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(addNewStimulus, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(addNewCalibration, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(addNewRandomizer, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(undo, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(redo, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(enter, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(tabForward, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(tabBackward, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(nextPage, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(previousPage, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(fastForward, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(rewind, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(play, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(pause, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(stop, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(togglePlayPause, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));

            // save and close get the same treatment as the navigation and media commands above:
            // always enabled at this level, and executing them only sets the notification. Any
            // real save or close behavior has to come from a binding closer to the target.
            root.CommandBindings.Add(new CommandBinding(save, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(close, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));

            root.CommandBindings.Add(new CommandBinding(toggleEnabled1, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(toggleEnabled2, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));

            // A command added to this class also needs its own line in this method; without one it
            // never reaches executedEventHandler through the window.
            root.CommandBindings.Add(new CommandBinding(clearFocus, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(selectAll, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(find, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(copy, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(paste, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(insert, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));
            root.CommandBindings.Add(new CommandBinding(delete, new ExecutedRoutedEventHandler(executedEventHandler), new CanExecuteRoutedEventHandler(canAlwaysExecute)));

        }
    }
}
