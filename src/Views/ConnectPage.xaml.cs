using System.Windows.Controls;

namespace GameItemTracker.Views
{
    public partial class ConnectPage : Page
    {
        public ConnectPage()
        {
            InitializeComponent();
        }
    }
}
