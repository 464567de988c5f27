/*
 * Gives WPF user controls one shared set of routed command bindings for the CydeTra commands,
 * wiring each command to an overridable handler on this control. The constructor pairs each
 * command with an execute method and one of two CanExecute predicates, then registers every
 * binding on this control. The first predicate, canAlwaysExecute, keeps a command enabled. The
 * second, onCanExecute, reports the command as disabled unless a subclass overrides it. Subclasses
 * must implement the abstract editing, movement, focus and zoom handlers. They may override the
 * virtual ones, whose defaults do no work. The bindings only react to commands routed through this
 * control or its descendants.
 */
using System;
using System.Windows.Input;
using core.input;
using core.vecmath;

namespace cydetra.gui.util
{
    /// <summary>
    /// A UserControl that knows how to route the common CydeTra commands. 
    /// 
    /// You need to override the method that you want to implement. Call base.{method}(e) 
    /// if you want to specify callbacks that should also be called by your subclass of
    /// the control and not just trigger once for this sub-control's event handler.
    /// </summary>
    public abstract class ILCommandHandlerUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Delegates made from virtual or abstract methods on this object dispatch to the most
        /// derived override, even though they are created in the base constructor. The subclass
        /// handlers therefore receive the commands.
        /// </summary>
        public ILCommandHandlerUserControl() : base()
        {
            // ==> general commands
            CommandBinding openBinding = new CommandBinding(CydeTraCommands.open, onOpen, canAlwaysExecute);
            // Open, close, find, select-all, clear-focus, movement, focus, zoom and reset-view
            // commands use canAlwaysExecute, so they stay enabled whatever state the subclass is
            // in.
            CommandBinding closeBinding = new CommandBinding(CydeTraCommands.close, onClose, canAlwaysExecute);
            
            // Save and the two toggles, like every binding below that passes onCanExecute, stay
            // disabled until a subclass overrides onCanExecute and sets CanExecute to true for
            // them.
            CommandBinding saveBinding = new CommandBinding(CydeTraCommands.save, onSave, onCanExecute);
            CommandBinding toggleEnabledBinding1 = new CommandBinding(CydeTraCommands.toggleEnabled1, onToggleEnabled1, onCanExecute);
            CommandBinding toggleEnabledBinding2 = new CommandBinding(CydeTraCommands.toggleEnabled2, onToggleEnabled2, onCanExecute);
            CommandBinding findBinding = new CommandBinding(CydeTraCommands.find, onFind, canAlwaysExecute);
            CommandBinding selectAll = new CommandBinding(CydeTraCommands.selectAll, onSelectAll, canAlwaysExecute);
            CommandBinding clearFocusBinding = new CommandBinding(CydeTraCommands.clearFocus, onClearFocus, canAlwaysExecute);

            // Copy, paste, insert and delete are gated by onCanExecute, so a subclass decides when
            // each can run, for example only while something is selected.
            CommandBinding copyBinding = new CommandBinding(CydeTraCommands.copy, onCopy, onCanExecute);
            CommandBinding pasteBinding = new CommandBinding(CydeTraCommands.paste, onPaste, onCanExecute);
            CommandBinding insertBinding = new CommandBinding(CydeTraCommands.insert, onInsert, onCanExecute);
            CommandBinding deleteBinding = new CommandBinding(CydeTraCommands.delete, onDelete, onCanExecute);

            CommandBinding undoBinding = new CommandBinding(CydeTraCommands.undo, onUndo, onCanExecute);
            CommandBinding redoBinding = new CommandBinding(CydeTraCommands.redo, onRedo, onCanExecute);

            // ==> placement related commands
            CommandBinding mouseMoveBinding = new CommandBinding(CydeTraCommands.moveByMouse, onMouseMove, canAlwaysExecute);
            // Most of the movement commands below go to abstract handlers, so every concrete
            // subclass must supply arrow and focus navigation.
            CommandBinding moveUpBinding = new CommandBinding(CydeTraCommands.moveUp, onMoveUp, canAlwaysExecute);
            CommandBinding moveDownBinding = new CommandBinding(CydeTraCommands.moveDown, onMoveDown, canAlwaysExecute);
            CommandBinding moveLeftBinding = new CommandBinding(CydeTraCommands.moveLeft, onMoveLeft, canAlwaysExecute);
            CommandBinding moveRightBinding = new CommandBinding(CydeTraCommands.moveRight, onMoveRight, canAlwaysExecute);
            CommandBinding moveFocusUpBinding = new CommandBinding(CydeTraCommands.moveFocusUp, onMoveFocusUp, canAlwaysExecute);
            CommandBinding moveFocusDownBinding = new CommandBinding(CydeTraCommands.moveFocusDown, onMoveFocusDown, canAlwaysExecute);
            CommandBinding moveFocusLeftBinding = new CommandBinding(CydeTraCommands.moveFocusLeft, onMoveFocusLeft, canAlwaysExecute);
            CommandBinding moveFocusRightBinding = new CommandBinding(CydeTraCommands.moveFocusRight, onMoveFocusRight, canAlwaysExecute);
            // Previous, next, control-level previous and next, home and end default to virtual
            // no-op handlers, so a subclass overrides only the ones it supports.
            CommandBinding moveToPrevBinding = new CommandBinding(CydeTraCommands.moveToPrev, onMoveToPrev, canAlwaysExecute);
            CommandBinding moveToNextBinding = new CommandBinding(CydeTraCommands.moveToNext, onMoveToNext, canAlwaysExecute);
            CommandBinding moveToPrevCtrlBinding = new CommandBinding(CydeTraCommands.moveToPrevCtrl, onMoveToPrevCtrl, canAlwaysExecute);
            CommandBinding moveToNextCtrlBinding = new CommandBinding(CydeTraCommands.moveToNextCtrl, onMoveToNextCtrl, canAlwaysExecute);
            CommandBinding moveToHomeBinding = new CommandBinding(CydeTraCommands.moveToHome, onMoveToHome, canAlwaysExecute);
            CommandBinding moveToEndBinding = new CommandBinding(CydeTraCommands.moveToEnd, onMoveToEnd, canAlwaysExecute);

            // Zoom in, zoom out and reset view call abstract handlers and are always enabled.
            CommandBinding zoomInBinding = new CommandBinding(CydeTraCommands.zoomIn, onZoomIn, canAlwaysExecute);
            CommandBinding zoomOutBinding = new CommandBinding(CydeTraCommands.zoomOut, onZoomOut, canAlwaysExecute);
            CommandBinding resetViewBinding = new CommandBinding(CydeTraCommands.resetView, onResetView, canAlwaysExecute);

            // ==> history related commands
            CommandBinding enterBinding = new CommandBinding(CydeTraCommands.enter, onEnter, onCanExecute);
            // Browse forward uses the browseForward command, while the browseBack command is bound
            // under the name rewindBinding. That binding is separate from the media rewind binding
            // below.
            CommandBinding forwardBinding = new CommandBinding(CydeTraCommands.browseForward, onBrowseForward, onCanExecute);
            CommandBinding rewindBinding = new CommandBinding(CydeTraCommands.browseBack, onBrowseBack, onCanExecute);
            CommandBinding nextPageBinding = new CommandBinding(CydeTraCommands.nextPage, onNextPage, onCanExecute);
            CommandBinding prevPageBinding = new CommandBinding(CydeTraCommands.previousPage, onPrevPage, onCanExecute);
            CommandBinding tabForwardBinding = new CommandBinding(CydeTraCommands.tabForward, onTabForward, onCanExecute);
            CommandBinding tabBackwardBinding = new CommandBinding(CydeTraCommands.tabBackward, onTabBackward, onCanExecute);
            
            // ==> media/playback commands
            CommandBinding playBinding = new CommandBinding(CydeTraCommands.play, onPlay, onCanExecute);
            // The playback bindings all share onCanExecute, so one override can enable or disable
            // the whole group, for example by checking whether media is loaded.
            CommandBinding pauseBinding = new CommandBinding(CydeTraCommands.pause, onPause, onCanExecute);
            CommandBinding stopBinding = new CommandBinding(CydeTraCommands.stop, onStop, onCanExecute);
            CommandBinding togglePlayPauseBinding = new CommandBinding(CydeTraCommands.togglePlayPause, onTogglePlayPause, onCanExecute);
            CommandBinding ffBinding = new CommandBinding(CydeTraCommands.fastForward, onFastForward, onCanExecute);
            CommandBinding rewBinding = new CommandBinding(CydeTraCommands.rewind, onRewind, onCanExecute);

            // ==> add new sub-experiment
            CommandBinding selectStimuliBinding = new CommandBinding(CydeTraCommands.selectStimuli, onSelectStimuli, onCanExecute);
            // The select and add-new bindings for stimuli, calibrations and randomizers are gated
            // the same way and default to handlers that do nothing.
            CommandBinding selectCalibrationsBinding = new CommandBinding(CydeTraCommands.selectCalibrations, onSelectCalibrations, onCanExecute);
            CommandBinding selectRandomizersBinding = new CommandBinding(CydeTraCommands.selectRandomizers, onSelectRandomizers, onCanExecute);

            CommandBinding addNewStimulusBinding = new CommandBinding(CydeTraCommands.addNewStimulus, onAddNewStimulus, onCanExecute);
            CommandBinding addNewCalibrationBinding = new CommandBinding(CydeTraCommands.addNewCalibration, onAddNewCalibration, onCanExecute);
            CommandBinding addNewRandomizerBinding = new CommandBinding(CydeTraCommands.addNewRandomizer, onAddNewRandomizer, onCanExecute);


            // add all bindings
            CommandBindings.Add(openBinding);
            // No binding takes effect until it is added to this control's CommandBindings
            // collection. Each binding created above has to be added here, or its command never
            // reaches its handler.
            CommandBindings.Add(closeBinding);
            CommandBindings.Add(saveBinding);
            CommandBindings.Add(toggleEnabledBinding1);
            CommandBindings.Add(toggleEnabledBinding2);
            CommandBindings.Add(findBinding);
            CommandBindings.Add(selectAll);
            CommandBindings.Add(clearFocusBinding);
            
            CommandBindings.Add(copyBinding);
            CommandBindings.Add(pasteBinding);
            CommandBindings.Add(insertBinding);
            CommandBindings.Add(deleteBinding);

            CommandBindings.Add(undoBinding);
            CommandBindings.Add(redoBinding);

            CommandBindings.Add(mouseMoveBinding);
            CommandBindings.Add(moveUpBinding);
            CommandBindings.Add(moveDownBinding);
            CommandBindings.Add(moveLeftBinding);
            CommandBindings.Add(moveRightBinding);
            CommandBindings.Add(moveFocusUpBinding);
            CommandBindings.Add(moveFocusDownBinding);
            CommandBindings.Add(moveFocusLeftBinding);
            CommandBindings.Add(moveFocusRightBinding);
            CommandBindings.Add(moveToPrevBinding);
            CommandBindings.Add(moveToNextBinding);
            CommandBindings.Add(moveToPrevCtrlBinding);
            CommandBindings.Add(moveToNextCtrlBinding);
            CommandBindings.Add(moveToHomeBinding);
            CommandBindings.Add(moveToEndBinding);

            CommandBindings.Add(zoomInBinding);
            CommandBindings.Add(zoomOutBinding);
            CommandBindings.Add(resetViewBinding);

            CommandBindings.Add(enterBinding);
            CommandBindings.Add(forwardBinding);
            CommandBindings.Add(rewindBinding);
            CommandBindings.Add(nextPageBinding);
            CommandBindings.Add(prevPageBinding);
            CommandBindings.Add(tabForwardBinding);
            CommandBindings.Add(tabBackwardBinding);
            
            CommandBindings.Add(playBinding);
            CommandBindings.Add(pauseBinding);
            CommandBindings.Add(stopBinding);
            CommandBindings.Add(togglePlayPauseBinding);
            CommandBindings.Add(ffBinding);
            CommandBindings.Add(rewBinding);

            CommandBindings.Add(selectStimuliBinding);
            CommandBindings.Add(selectCalibrationsBinding);
            CommandBindings.Add(selectRandomizersBinding);

            CommandBindings.Add(addNewStimulusBinding);
            CommandBindings.Add(addNewCalibrationBinding);
            CommandBindings.Add(addNewRandomizerBinding);
        }


        /// <summary>
        /// Every concrete subclass must implement these editing handlers. Save, copy, paste,
        /// delete, undo and redo still run only when onCanExecute allows them, while clear focus is
        /// always enabled.
        /// </summary>
        protected abstract void onSave(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onClearFocus(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onCopy(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onPaste(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onDelete(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onUndo(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onRedo(Object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Both the direct movement handlers and the focus movement handlers are abstract and
        /// always enabled, so their implementations are called whenever the command reaches this
        /// control.
        /// </summary>
        protected abstract void onMoveUp(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveDown(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveLeft(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveRight(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveFocusUp(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveFocusDown(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveFocusLeft(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onMoveFocusRight(Object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// The view handlers are abstract. A subclass with nothing to zoom must still implement
        /// them, for example as empty methods.
        /// </summary>
        protected abstract void onZoomIn(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onZoomOut(Object sender, ExecutedRoutedEventArgs e);
        protected abstract void onResetView(Object sender, ExecutedRoutedEventArgs e);


        /** canExecute handlers**/
        private static void canAlwaysExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the query handled stops the CanExecute route at this control, so an ancestor
            // cannot disable a command bound here.
            e.CanExecute = true;
            e.Handled = true;
        }

        protected virtual void onCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Leaving the query unhandled with CanExecute false lets it keep bubbling, so an
            // ancestor binding for the same command may still enable it. An override that returns
            // true should also set Handled.
            e.CanExecute = false;
            e.Handled = false;
        }



        /** command handlers **/
        protected virtual void onOpen(Object sender, ExecutedRoutedEventArgs e)
        {
            // This default does no work. The virtual handlers below follow the same pattern, and a
            // subclass overrides them to add behaviour, calling base only if it wants this default
            // as well.
            e.Handled = false;
        }
        protected virtual void onClose(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// The two toggle commands have separate handlers, so a subclass can tie each one to a
        /// different enable flag.
        /// </summary>
        protected virtual void onToggleEnabled1(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onToggleEnabled2(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onFind(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onSelectAll(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Insert is gated by onCanExecute, so overriding this handler alone is not enough:
        /// onCanExecute must also return true for the insert command.
        /// </summary>
        protected virtual void onInsert(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// The moveByMouse command is handled here and not through WPF mouse events. A subclass
        /// that needs pointer movement therefore overrides this method.
        /// </summary>
        protected virtual void onMouseMove(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onMoveToPrev(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onMoveToNext(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// The Ctrl variants are separate commands from moveToPrev and moveToNext, so a subclass
        /// can give each one a different step size.
        /// </summary>
        protected virtual void onMoveToPrevCtrl(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onMoveToNextCtrl(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onMoveToHome(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onMoveToEnd(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// Enter and the browse, page and tab handlers all use onCanExecute, so they do nothing
        /// until a subclass enables them and overrides the handler.
        /// </summary>
        protected virtual void onEnter(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onBrowseForward(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onBrowseBack(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onNextPage(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onPrevPage(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Tab navigation is bound as CydeTra commands, so a subclass that overrides these handlers
        /// and enables them through onCanExecute receives them.
        /// </summary>
        protected virtual void onTabForward(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onTabBackward(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// The play, pause, stop, toggle, fast forward and rewind defaults do nothing, so a media
        /// subclass has to override both these handlers and onCanExecute.
        /// </summary>
        protected virtual void onPlay(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onPause(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onStop(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onTogglePlayPause(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onFastForward(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onRewind(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// The selection handlers for stimuli, calibrations and randomizers do nothing by default
        /// and are enabled only through onCanExecute.
        /// </summary>
        protected virtual void onSelectStimuli(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onSelectCalibrations(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onSelectRandomizers(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }

        protected virtual void onAddNewStimulus(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        protected virtual void onAddNewCalibration(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// The add-new handlers follow the same pattern. Like the others, each must be overridden
        /// and enabled before its command has any effect.
        /// </summary>
        protected virtual void onAddNewRandomizer(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = false;
        }
    }
}
