using System.Windows.Controls;

namespace GameItemTracker.Views
{
    public partial class TrackingPage : Page
    {
        public TrackingPage()
        {
            InitializeComponent();
        }
    }
}
