/*
 * A tray icon window whose exit button removes the icon and shuts the application down.
 */
using System.Windows;

namespace ZalviTor.View
{
    public partial class TaskbarView
    {
        public TaskbarView()
        {
            InitializeComponent();
            TaskbarIcon.Icon = Properties.Resources.evbenex;
        }
        
        private void ExitButtonClick(object sender, RoutedEventArgs e)
        {
            // The icon is disposed first so that it does not linger in the tray after shutdown.
            TaskbarIcon.Dispose();
            Application.Current.Shutdown();
        }
    }
}
