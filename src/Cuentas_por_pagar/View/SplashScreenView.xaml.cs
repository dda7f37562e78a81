/*
 * A splash window that shows the application version in tbkVersion and caps its height at the
 * primary screen's maximized height.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window
    {
        public SplashScreenView()
        {
            InitializeComponent();
            // Uses the ClickOnce_UpdatedVersion environment variable when it is set; if it is
            // null, falls back to the executing assembly's four-part version, such as 1.2.0.0.
            var clickOnceVersion = Environment.GetEnvironmentVariable("ClickOnce_UpdatedVersion") ?? Assembly.GetExecutingAssembly().GetName().Version.ToString();
            tbkVersion.Text = $@"Version: {clickOnceVersion}";
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }
    }
}
