/*
 * A window that restores its saved size and position from application settings and saves them back
 * when it closes, unless NotSavePosition is set. The constructor also calls WindowSinker.Sink. A
 * left mouse press on the grid drags the window. Clicking a grid bound to an Item runs
 * CheckUncheckItemCommand on a TrackingOnlineViewModel.
 */
using GameItemTracker.Classes;
using GameItemTracker.Models;
using GameItemTracker.ViewModels;
using GameItemTracker.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GameItemTracker
{
    /// <summary>
    /// ExtWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExtWindow : Window
    {
        WindowSinker sinker;

        public bool NotSavePosition { get; set; }

        public ExtWindow()
        {
            InitializeComponent();

            // The saved bounds are applied once the native window exists. Nothing changes until an
            // earlier close has set BWIsPositionSaved.
            SourceInitialized += (s, e) =>
            {
                if (Properties.Settings.Default.BWIsPositionSaved)
                {
                    Top = Properties.Settings.Default.BWTop;
                    Left = Properties.Settings.Default.BWLeft;

                    Height = Properties.Settings.Default.BWHeight;
                    Width = Properties.Settings.Default.BWWidth;
                }
            };

            Closing += (s, e) =>
            {
                // When this is true, the previously stored bounds stay in settings.
                if (NotSavePosition){ return; }

                Properties.Settings.Default.BWTop = Top;
                Properties.Settings.Default.BWLeft = Left;
                Properties.Settings.Default.BWHeight = Height;
                Properties.Settings.Default.BWWidth = Width;
                // This flag marks the stored values as valid, so the next window's
                // SourceInitialized handler restores them.
                Properties.Settings.Default.BWIsPositionSaved = true;
                Properties.Settings.Default.Save();
            };

            sinker = new WindowSinker(this);
            sinker.Sink();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, so the check guards it.
                DragMove();
            }

        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only grids bound to an Item act, and any other window DataContext ignores the click.
            if ((sender as Grid).DataContext is Item item) {
                if (!(DataContext is TrackingOnlineViewModel)) { return; }
                (DataContext as TrackingOnlineViewModel).CheckUncheckItemCommand.Execute(item);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
