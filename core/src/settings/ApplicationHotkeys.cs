/*
 * Binds the application's default keyboard, mouse-wheel and mouse shortcuts to the shared command
 * objects as a serializable settings entry. Both construction and deserialization run the same
 * setup routine. That routine appends gestures to each command's input-gesture collection rather
 * than replacing them.
 */
using System.Runtime.Serialization;
using System.Windows.Input;
using core.input;

namespace core.settings
{
    [DataContract(Namespace = "braralio")]
    public class ApplicationHotkeys : SettingEntry
    {
        public ApplicationHotkeys()
        {
            InitInputs();
        }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so this hook repeats the
        /// setup for objects read from storage.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            InitInputs();
        }

        /// <summary>
        /// Each call appends to static command collections, so every constructed or deserialized
        /// instance adds the same gestures again.
        /// </summary>
        private void InitInputs()
        {
            // General
            KeyGesture lStr = new(Key.Q, ModifierKeys.Control);
            CydeTraCommands.close.InputGestures.Add(lStr);
            CydeTraCommands.enter.InputGestures.Add(new KeyGesture(Key.Enter));
            CydeTraCommands.toggleEnabled1.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
            // MultiKeyGesture takes one modifier and two keys, here Control with N then C; the
            // other add commands follow the same pattern with a different second key.
            CydeTraCommands.addNewCalibration.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.N, Key.C));
            CydeTraCommands.toggleEnabled2.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));

            // Element or View focused
            CydeTraCommands.selectCalibrations.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.A, Key.C));
            CydeTraCommands.selectRandomizers.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.A, Key.R));
            CydeTraCommands.addNewRandomizer.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.N, Key.R));
            CydeTraCommands.selectStimuli.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.A, Key.A));
            CydeTraCommands.addNewStimulus.InputGestures.Add(new MultiKeyGesture(ModifierKeys.Control, Key.N, Key.A));
            CydeTraCommands.resetView.InputGestures.Add(new KeyGesture(Key.Home, ModifierKeys.Control));
            // Zoom in has three triggers: Control with the wheel up, Control with the
            // main-keyboard plus key, and Control with the numeric-keypad plus key.
            CydeTraCommands.zoomIn.InputGestures.Add(new WheelGesture(WheelGesture.Move.Up, ModifierKeys.Control));
            KeyGesture gestureIn1 = new(Key.OemPlus, ModifierKeys.Control); CydeTraCommands.zoomIn.InputGestures.Add(gestureIn1);
            KeyGesture gestureIn2 = new(Key.Add, ModifierKeys.Control); CydeTraCommands.zoomIn.InputGestures.Add(gestureIn2);
            // Zoom out mirrors zoom in, using the wheel down and the two minus keys.
            CydeTraCommands.zoomOut.InputGestures.Add(new WheelGesture(WheelGesture.Move.Down, ModifierKeys.Control));
            KeyGesture gestureOut1 = new(Key.OemMinus, ModifierKeys.Control); CydeTraCommands.zoomOut.InputGestures.Add(gestureOut1);
            KeyGesture gestureOut2 = new(Key.Subtract, ModifierKeys.Control); CydeTraCommands.zoomOut.InputGestures.Add(gestureOut2);
            CydeTraCommands.moveByMouse.InputGestures.Add(new MouseGesture(MouseAction.LeftClick, ModifierKeys.Control));

            // Node focused
            CydeTraCommands.moveToPrevCtrl.InputGestures.Add(new KeyGesture(Key.PageUp, ModifierKeys.Control));
            CydeTraCommands.moveToNextCtrl.InputGestures.Add(new KeyGesture(Key.PageDown, ModifierKeys.Control));
            // Space has no modifier, so it fires whenever the command's target has focus.
            CydeTraCommands.togglePlayPause.InputGestures.Add(new KeyGesture(Key.Space));

            // Edit
            CydeTraCommands.redo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
            CydeTraCommands.delete.InputGestures.Add(new KeyGesture(Key.Delete));
            CydeTraCommands.clearFocus.InputGestures.Add(new KeyGesture(Key.Escape));
        }
    }
}
