/*
 * Shows a window that displays a caller-supplied error text and closes when its OK button is
 * clicked.
 */
using System.Windows;

namespace Cuentas_por_pagar.Resources.Messages
{
    /// <summary>
    /// Lógica de interacción para ErrorMessage.xaml
    /// </summary>
    public partial class ErrorMessage : Window
    {
        public ErrorMessage(string errorMessage)
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates the text block from the
            // XAML.
            ErrorMessageTextBlock.Text = errorMessage;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
