using GameItemTracker.ViewModels;
using System.Windows.Controls;

namespace GameItemTracker.Views
{
    /// <summary>
    /// Its caller gives the SelectItemsViewModel as DataContext.
    /// </summary>
    public partial class SelectItemsPage : Page
    {
        public SelectItemsPage()
        {
            InitializeComponent();
            Loaded += (s, e) => ((SelectItemsViewModel)DataContext).AppearingCommand.Execute(null);
        }
    }
}
