/*
 * A first-launch page that runs its view model's AppearingCommand when loaded. When a language is
 * picked in a SelectFieldControl, it switches the thread's UI culture and stores the culture name
 * in settings. It then refreshes the main window's frame so the content reloads under the new
 * culture.
 */
using CommunityToolkit.Mvvm.Messaging;
using GameItemTracker.Classes;
using GameItemTracker.Controls;
using GameItemTracker.Models;
using GameItemTracker.ViewModels;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GameItemTracker.Views
{
    /// <summary>
    /// FirstLaunchPage.xaml の相互作用ロジック
    /// </summary>
    public partial class FirstLaunchPage : Page
    {
        public FirstLaunchPage()
        {
            InitializeComponent();
            // DataContext must be a FirstLaunchViewModel by the time Loaded fires, or the cast
            // throws.
            Loaded += (s, e) => ((FirstLaunchViewModel)DataContext).AppearingCommand.Execute(null);
        }

        private void SelectFieldControl_SelectedFieldChanged(object sender, System.EventArgs e)
        {
            // ロードが完了してから変更イベントをチェックする
            if (!(((FirstLaunchViewModel)DataContext)?.IsLoaded ?? false)) { return; }

            // A selection that is not an AppLanguage becomes null and is ignored.
            var selected = (sender as SelectFieldControl).SelectedCurrentItem as AppLanguage;

            if (selected != null)
            {
                // 選択後、現在のUIカルチャとCfgファイルのカルチャを変更する
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(selected.CultureName);
                Properties.Settings.Default.AppLanguage = selected.CultureName;
                // Saving keeps the chosen culture beyond this session.
                Properties.Settings.Default.Save();

                // MainWindowのフレームコンテンツをリフレッシュ
                (Application.Current.MainWindow as MainWindow).frame.Refresh();
            }
        }
    }
}
