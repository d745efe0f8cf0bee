/*
 * Collects a first-time player's nickname, profile picture and language choice, then saves the
 * player and moves on to game selection. Appearing preselects the language that matches the stored
 * setting and sets IsLoaded. LoadImage reads a chosen jpg or png, shrinks it to 110 pixels wide,
 * and keeps it twice: as a Base64 string on Player for saving, and as a BitmapImage for display.
 * Continue checks that both a nickname and a picture are set, gives the player a new GUID id,
 * publishes it as App.CurrentPlayer, writes it as JSON to player.json in App.Location and
 * navigates to SelectGamePage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Models;
using GameItemTracker.Properties;
using GameItemTracker.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using SkiaSharp;

namespace GameItemTracker.ViewModels;

public partial class FirstLaunchViewModel : MyBaseViewModel
{
    [ObservableProperty] private Player player = new Player();
    [ObservableProperty] private BitmapImage playerPicture;

    [ObservableProperty]
    List<AppLanguage> appLanguages = new List<AppLanguage>()
    {
        new AppLanguage() { Title = "English", CultureName = "en-US" },
        new AppLanguage() { Title = "Русский", CultureName = "ru-RU" }
    };
    [ObservableProperty] AppLanguage selectedLanguage;
    
    [ObservableProperty] private bool isLoaded;
    
    public FirstLaunchViewModel()
    {
    }

   [RelayCommand]
    async Task Appearing()
    {
        // FirstOrDefault leaves SelectedLanguage null when the stored culture name matches neither
        // entry.
        SelectedLanguage = AppLanguages.FirstOrDefault(i=>i.CultureName == Settings.Default.AppLanguage);
        IsLoaded = true;
    }
    
    [RelayCommand]
    async Task LoadImage()
    {
        var dialog = new OpenFileDialog();
        dialog.Multiselect = false;
        dialog.Filter = "Image Files|*.jpg;*.jpeg;*.png";
  
        if (dialog.ShowDialog() == true)
        {
            var bytes = await File.ReadAllBytesAsync(dialog.FileName);
            // 110 is the target width in pixels; the height follows the source's aspect ratio.
            var resized = ResizeImage(bytes, 110);
            Player.Picture = Convert.ToBase64String(resized);
            PlayerPicture = ToImage(resized);
        }
    }
    
    /// <summary>
    /// Keeps the aspect ratio: for an 800x600 source and newWidth 110, ratio is 0.75, so the height
    /// is 82.5, which truncates to 82. The output is always JPEG at quality 80, whatever the input
    /// format was.
    /// </summary>
    public byte[] ResizeImage(byte[] imgBytes, int newWidth)
    {
        using (var originalBitmap = SKBitmap.Decode(imgBytes))
        {
            var ratio = (double)originalBitmap.Height / originalBitmap.Width;
            var newHeight = newWidth * ratio;
            using (SKBitmap resizedBitmap = originalBitmap.Resize(new SKImageInfo(newWidth, (int)newHeight), SKFilterQuality.Low))
            {
                using (SKImage resizedImage = SKImage.FromBitmap(resizedBitmap))
                {
                    using (SKData resizedData = resizedImage.Encode(SKEncodedImageFormat.Jpeg, 80))
                    {
                        var memoryStream = new MemoryStream();
                        resizedData.SaveTo(memoryStream);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        return memoryStream.ToArray();
                    }
                }
                
            }
        }
    }

    private BitmapImage ToImage(byte[] array) 
    {
        using (var ms = new System.IO.MemoryStream(array)) {
            var image = new BitmapImage();
  
            image.BeginInit();
            // OnLoad makes the image read all of its pixels during EndInit, so the stream can be
            // disposed when the using block ends and the image stays usable.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = ms;
            image.EndInit();

            return image;
        }
    }
    
    [RelayCommand]
    async Task Continue()
    {
        // Clearing the flag first hides the message from an earlier attempt. The checks return at
        // the first failure, so only one message shows at a time.
        HasValidationErrors = false;

        if (string.IsNullOrEmpty(Player.NickName))
        {
            HasValidationErrors = true;
            ValidationErrorMessage = "Please type your Nickname";
            
            return;
        }

        if (string.IsNullOrEmpty(Player.Picture))
        {
            HasValidationErrors = true;
            ValidationErrorMessage = "Please select your Profile picture";
            return;
        }
        
        // A fresh id is made on each successful Continue, before the player is published and
        // saved.
        this.Player.Id = Guid.NewGuid().ToString();
        App.CurrentPlayer = Player;
        var json = JsonConvert.SerializeObject(Player);
        File.WriteAllText(System.IO.Path.Combine(App.Location, "player.json"), json);
            
        MainWindow.NavigateTo(new SelectGamePage());
    }

    string GenerateId()
    {
        // Returns a zero-padded six-digit string in the range 000000 to 999999; for example, 42
        // becomes "000042".
        return RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
    }
}
