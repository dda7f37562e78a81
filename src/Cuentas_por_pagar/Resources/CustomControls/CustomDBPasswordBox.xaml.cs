/*
 * User control that copies its inner password box's text into a plain-string Password dependency
 * property on every change, so the value can be bound, for example to a view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cuentas_por_pagar.Resources.CustomControls
{
    public partial class CustomDBPasswordBox : UserControl
    {
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(CustomDBPasswordBox));

        public CustomDBPasswordBox()
        {
            InitializeComponent();
            // Only the direction from the inner box to the property is wired, so setting Password
            // does not change the inner box.
            pbPassword.PasswordChanged += OnPasswordChanged;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = pbPassword.Password;
        }
    }
}
