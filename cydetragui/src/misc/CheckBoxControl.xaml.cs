/*
 * Wraps a single CheckBox whose label comes from Text and whose state is read and written through
 * IsChecked on the inner box. The inner box's Checked and Unchecked events both go to one handler,
 * which re-raises them as CheckBoxChecked with this control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.misc
{
    /// <summary>
    /// Lógica interna para CheckBoxControl.xaml
    /// </summary>
    public partial class CheckBoxControl : UserControl
    {
        /// <summary>
        /// Evento utilizado para notificar se o checkbox foi alterado
        /// </summary>
        public event EventHandler<RoutedEventArgs> CheckBoxChecked;

        /// <summary>
        /// Inicializa o campo de texto de descrição
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(CheckBoxControl));

        /// <summary>
        /// Obtem ou define o texto de descrição
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Obtem ou define o valor se o Checkbox está checked.
        /// </summary>
        public bool? IsChecked
        {
            // Forwards to the inner box, so setting true or false raises CheckBoxChecked when the
            // state changes; null makes the box indeterminate, which raises neither Checked nor
            // Unchecked.
            get { return checkBox.IsChecked; }
            set { checkBox.IsChecked = value; }
        }

        /// <summary>
        /// Inicializa CheckBoxControl
        /// </summary>
        public CheckBoxControl()
        {
            // Assigns the inner checkBox field that IsChecked dereferences.
            InitializeComponent();
        }

        /// <summary>
        /// Propaga o evento de checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            //Seta a propagação do evento
            CheckBoxChecked?.Invoke(this, e);
        }
    }
}
