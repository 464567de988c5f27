using System.Windows.Input;

namespace core.input
{
    /// <summary>
    /// The UI commands CydeTraCommands offers: WPF's own commands where one exists, else a command of its own.
    /// </summary>
    public static class UIResources
    {
        public static RoutedUICommand openCommand => ApplicationCommands.Open;
        public static RoutedUICommand saveCommand => ApplicationCommands.Save;
        public static RoutedUICommand findCommand => ApplicationCommands.Find;
        public static RoutedUICommand selectAllCommand => ApplicationCommands.SelectAll;
        public static RoutedUICommand copyCommand => ApplicationCommands.Copy;
        public static RoutedUICommand pasteCommand => ApplicationCommands.Paste;
        public static RoutedUICommand insertCommand { get; } = new RoutedUICommand("Insert", "Insert", typeof(UIResources));
        public static RoutedUICommand deleteCommand => ApplicationCommands.Delete;
        public static RoutedUICommand undoCommand => ApplicationCommands.Undo;
        public static RoutedUICommand redoCommand => ApplicationCommands.Redo;

        public static RoutedUICommand moveUpCommand => ComponentCommands.MoveUp;
        public static RoutedUICommand moveDownCommand => ComponentCommands.MoveDown;
        public static RoutedUICommand moveLeftCommand => ComponentCommands.MoveLeft;
        public static RoutedUICommand moveRightCommand => ComponentCommands.MoveRight;

        public static RoutedUICommand moveFocusUpAndScrollIfNecessaryCommand => ComponentCommands.MoveFocusUp;
        public static RoutedUICommand moveFocusDownAndScrollIfNecessaryCommand => ComponentCommands.MoveFocusDown;
        public static RoutedUICommand moveFocusLeftAndScrollIfNecessaryCommand { get; } = new RoutedUICommand("Move Focus Left", "MoveFocusLeft", typeof(UIResources));
        public static RoutedUICommand moveFocusRightAndScrollIfNecessaryCommand { get; } = new RoutedUICommand("Move Focus Right", "MoveFocusRight", typeof(UIResources));

        public static RoutedUICommand moveToPrevCommand { get; } = new RoutedUICommand("Move To Previous", "MoveToPrev", typeof(UIResources));
        public static RoutedUICommand moveToNextCommand { get; } = new RoutedUICommand("Move To Next", "MoveToNext", typeof(UIResources));
        public static RoutedUICommand moveToHomeCommand => ComponentCommands.MoveToHome;
        public static RoutedUICommand moveToEndCommand => ComponentCommands.MoveToEnd;

        public static RoutedUICommand zoomInCommand => NavigationCommands.IncreaseZoom;
        public static RoutedUICommand zoomOutCommand => NavigationCommands.DecreaseZoom;
        public static RoutedUICommand browseForwardCommand => NavigationCommands.BrowseForward;
        public static RoutedUICommand browseBackCommand => NavigationCommands.BrowseBack;
        public static RoutedUICommand nextPageCommand => NavigationCommands.NextPage;
        public static RoutedUICommand previousPageCommand => NavigationCommands.PreviousPage;
        public static RoutedUICommand tabForwardCommand => System.Windows.Documents.EditingCommands.TabForward;
        public static RoutedUICommand tabBackwardCommand => System.Windows.Documents.EditingCommands.TabBackward;

        public static RoutedUICommand playCommand => MediaCommands.Play;
        public static RoutedUICommand pauseCommand => MediaCommands.Pause;
        public static RoutedUICommand stopCommand => MediaCommands.Stop;
        public static RoutedUICommand togglePlayPauseCommand => MediaCommands.TogglePlayPause;
        public static RoutedUICommand fastForwardCommand => MediaCommands.FastForward;
        public static RoutedUICommand rewindCommand => MediaCommands.Rewind;
    }
}
