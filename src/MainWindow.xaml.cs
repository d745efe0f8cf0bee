using GameItemTracker.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GameItemTracker
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When set, the back entries are removed once the frame's current navigation completes.
        /// </summary>
        public bool NeedClean { get; set; }

        private static MainWindow Current => Application.Current.MainWindow as MainWindow;

        public MainWindow()
        {
            InitializeComponent();
        }

        public static void NavigateTo(Page page)
        {
            Current.frame.Navigate(page);
        }

        public static void NavigateToHome()
        {
            NavigateTo(new SelectGamePage());
        }

        public static void ClearHistory()
        {
            while (Current.frame.CanGoBack)
            {
                Current.frame.RemoveBackEntry();
            }
        }

        public static void ShowSettingsButton()
        {
            Current.settingsButton.Visibility = Visibility.Visible;
        }

        private void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (NeedClean)
            {
                NeedClean = false;
                ClearHistory();
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateTo(new FirstLaunchPage());
        }
    }
}
