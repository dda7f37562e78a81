/*
 * Toast-style window that shows a message, fades in at the bottom-right of the work area, and
 * after a set number of seconds fades out and closes itself.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Cuentas_por_pagar.Resources.Messages
{
    /// <summary>
    /// Interaction logic for CompletedProcessMessage.xaml
    /// </summary>
    public partial class CompletedProcessMessage : Window
    {
        public CompletedProcessMessage(string message)
        {
            InitializeComponent();
            NotificationText.Text = message;
        }

        public void ShowNotification(int durationInSeconds)
        {
            // Positioning and the timer wait for Loaded; the handler is attached before Show so it
            // runs once the window has loaded.
            Loaded += (s, e) =>
            {
                var workingArea = SystemParameters.WorkArea;
                // Leaves a 10-unit margin from the right and bottom edges of the work area, which
                // excludes the taskbar.
                Left = workingArea.Right - Width - 10;
                Top = workingArea.Bottom - Height - 10;

                ((Storyboard)Resources["FadeInAnimation"]).Begin(this);

                var timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(durationInSeconds)
                };

                timer.Tick += (sender, args) =>
                {
                    // Stopping first makes the tick act only once, and Close runs only after the
                    // fade-out storyboard completes.
                    timer.Stop();
                    var fadeOut = (Storyboard)Resources["FadeOutAnimation"];
                    fadeOut.Completed += (o, eventArgs) => Close();
                    fadeOut.Begin(this);
                };

                timer.Start();
            };

            Show();
        }
    }
}
