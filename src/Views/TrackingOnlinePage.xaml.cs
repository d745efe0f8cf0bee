using GameItemTracker.ViewModels;
using System.Windows.Controls;

namespace GameItemTracker.Views
{
    /// <summary>
    /// Its caller gives the TrackingOnlineViewModel, with its Room, as DataContext.
    /// </summary>
    public partial class TrackingOnlinePage : Page
    {
        public TrackingOnlinePage()
        {
            InitializeComponent();
            Loaded += (s, e) => ((TrackingOnlineViewModel)DataContext).AppearingCommand.Execute(null);
        }
    }
}
