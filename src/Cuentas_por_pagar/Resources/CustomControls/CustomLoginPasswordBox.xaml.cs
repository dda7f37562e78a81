/*
 * User control that exposes its inner password box's contents as a SecureString Password
 * dependency property, refreshed on every password change so that bindings receive the current
 * value.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Cuentas_por_pagar.Resources.CustomControls
{
    public partial class CustomLoginPasswordBox : UserControl
    {
        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(SecureString), typeof(CustomLoginPasswordBox));

        public CustomLoginPasswordBox()
        {
            InitializeComponent();
            pbPassword.PasswordChanged += OnPasswordChanged;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Assigns the SecurePassword obtained on this change, and the property is never pushed
            // back into the inner box.
            Password = pbPassword.SecurePassword;
        }
    }

}
