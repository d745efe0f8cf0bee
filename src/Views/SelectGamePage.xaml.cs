using GameItemTracker.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace GameItemTracker.Views
{
    public partial class SelectGamePage : Page
    {
        public SelectGamePage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
        }

        /// <summary>
        /// The frame keeps this page for Back, which loads it again: the games are read only once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Page_Loaded;
            ((SelectGameViewModel)DataContext).AppearingCommand.Execute(null);
        }
    }
}
