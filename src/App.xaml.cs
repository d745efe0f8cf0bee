using GameItemTracker.Classes;
using GameItemTracker.Models;
using GameItemTracker.Properties;
using GameItemTracker.Views;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace GameItemTracker
{
    public partial class App : Application
    {
        /// <summary>
        /// The program's folder, with no trailing separator.
        /// </summary>
        public static string Location { get; } = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static Player CurrentPlayer { get; set; }
        public static GITSignalRHub SignalRHub { get; } = new(Settings.Default.ServerAddress);
        public static RestClient RestClient { get; } = new(Settings.Default.ServerAddress);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.AppLanguage);

            var window = new MainWindow();
            MainWindow = window;
            window.Show();

            // player.json is written by the first launch page; once it is there, that page is
            // skipped.
            var playerFile = Path.Combine(Location, "player.json");
            if (File.Exists(playerFile))
            {
                CurrentPlayer = JsonConvert.DeserializeObject<Player>(File.ReadAllText(playerFile));
                GameItemTracker.MainWindow.NavigateTo(new SelectGamePage());
            }
            else
            {
                GameItemTracker.MainWindow.NavigateTo(new FirstLaunchPage());
            }
        }
    }
}
