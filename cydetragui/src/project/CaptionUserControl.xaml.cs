/*
 * Draws a title bar with the caption text in a stretching column and minimize, maximize and close
 * buttons in three 40-wide columns. A button click, or a double-click on the caption text, only
 * re-raises a matching event with this control as sender, so the hosting window must subscribe and
 * change its own state. Each Hide property stores a flag and collapses or restores its button's
 * column, which gives the freed space to the caption column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cydetra.gui.project
{
    /// <summary>
    /// Lógica interna para CaptionUserControl.xaml
    /// </summary>
    public partial class CaptionUserControl : UserControl
    {
        #region Events

        /// <summary>
        /// Evento utilizado para notificar se o botão minimizar foi clicado
        /// </summary>
        public event EventHandler OnMinimizeEvent;

        /// <summary>
        /// Evento utilizado para notificar se o botão maximizar foi clicado
        /// </summary>
        public event EventHandler OnMaximizeEvent;

        /// <summary>
        /// Evento utilizado para notificar o duplo clique
        /// </summary>
        public event EventHandler OnDoubleClickEvent;

        /// <summary>
        /// Evento utilizado para notificar se o botão fechar foi clicado
        /// </summary>
        public event EventHandler OnCloseEvent;

        #endregion

        /// <summary>
        /// Flag que indica se o botão "Minimizar" está oculto
        /// </summary>
        private Boolean _hideMinimizeButtonCaption;

        /// <summary>
        /// Flag que indica se o botão "Maximizar" está oculto
        /// </summary>
        private Boolean _hideMaximizeButtonCaption;

        /// <summary>
        /// Flag que indica se o botão "Fechar" está oculto
        /// </summary>
        private Boolean _hideCloseButtonCaption;

        /// <summary>
        /// Inicializa o caption da aplicação
        /// </summary>
        public static readonly DependencyProperty ApplicationCaptionProperty =
            DependencyProperty.Register("ApplicationCaption", typeof(String), typeof(CaptionUserControl));

        /// <summary>
        /// Inicializa CaptionUserControl
        /// </summary>
        public CaptionUserControl()
        {
            // Assigns the named column fields that the Hide setters resize.
            InitializeComponent();
        }

        /// <summary>
        /// Obtém ou ajusta o caption da aplicação
        /// </summary>
        public String ApplicationCaption
        {
            // The caption label binds to this value by element name, so assigning it updates the
            // shown text.
            get => (String)GetValue(ApplicationCaptionProperty);
            set => SetValue(ApplicationCaptionProperty, value);
        }

        /// <summary>
        /// Propriedade que oculta o botão minimizar
        /// </summary>
        public Boolean HideMinimizeButtonCaption
        {
            // Returns the stored flag only; the column width is not read back.
            get { return _hideMinimizeButtonCaption; }
            set
            {
                _hideMinimizeButtonCaption = value;
                // True sets a local width of zero star, which outranks the style setter, so the
                // column drops from 40 to nothing and the caption column's star share takes the
                // space.
                if (_hideMinimizeButtonCaption)
                {
                    MinimizeButtonGrid.Width = new GridLength(0, GridUnitType.Star);
                }

                else
                {
                    // FindResource throws if the key is missing; this style is declared in the
                    // control's own XAML resources.
                    var captionColumnDefinitionStyle = FindResource("CaptionColumnDefinitionStyle") as Style;
                    // The local zero-star width must be cleared, or it would keep overriding the
                    // style setter and the button would stay hidden.
                    this.MinimizeButtonGrid.ClearValue(ColumnDefinition.WidthProperty);
                    // Reapplying the style restores the 40 width, so hiding then showing takes the
                    // column from 40 to 0* and back to 40.
                    this.MinimizeButtonGrid.Style = captionColumnDefinitionStyle;
                }
            }
        }

        /// <summary>
        /// Propriedade que oculta o botão maximizar
        /// </summary>
        public Boolean HideMaximizeButtonCaption
        {
            get { return _hideMaximizeButtonCaption; }

            set
            {
                _hideMaximizeButtonCaption = value;
                if (_hideMaximizeButtonCaption)
                {
                    // Same collapse as the minimize column: a zero-star width hides the maximize
                    // button.
                    MaximizeButtonGrid.Width = new GridLength(0, GridUnitType.Star);
                }

                else
                {
                    var captionColumnDefinitionStyle = FindResource("CaptionColumnDefinitionStyle") as Style;
                    // Clears the local width first so the style's 40 setter can take effect again.
                    this.MaximizeButtonGrid.ClearValue(ColumnDefinition.WidthProperty);
                    this.MaximizeButtonGrid.Style = captionColumnDefinitionStyle;
                }
            }
        }

        /// <summary>
        /// Propriedade que oculta o botão fechar
        /// </summary>
        public Boolean HideCloseButtonCaption
        {
            get { return _hideCloseButtonCaption; }
            set
            {
                _hideCloseButtonCaption = value;
                if (_hideCloseButtonCaption)
                {
                    // A zero-star width hides the close button and widens the caption column.
                    CloseButtonGrid.Width = new GridLength(0, GridUnitType.Star);
                }

                else
                {
                    var captionColumnDefinitionStyle = FindResource("CaptionColumnDefinitionStyle") as Style;
                    this.CloseButtonGrid.ClearValue(ColumnDefinition.WidthProperty);
                    this.CloseButtonGrid.Style = captionColumnDefinitionStyle;
                }
            }
        }

        /// <summary>
        /// Propaga o evento de clique do botão minimizar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // The click's RoutedEventArgs is passed on as plain EventArgs, and handlers get this
            // control, not the button, as sender.
            OnMinimizeEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Propaga o evento de clique do botão maximizar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            OnMaximizeEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Propaga o evento de duplo clique
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fires only for double-clicks on the caption label, not on the buttons.
            OnDoubleClickEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Propaga o evento de clique do botão fechar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is left to subscribers; with none attached the click does nothing.
            OnCloseEvent?.Invoke(this, e);
        }

        private delegate void DeviceInformationDelegate();
    }
}
