using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameItemTracker.Models;

public partial class Game : ObservableObject
{
    [ObservableProperty]
    private string name;
    [ObservableProperty]
    private ObservableCollection<Item> items = [];
    [ObservableProperty]
    private ImageSource image;

    public void SetImage(string imagePath)
    {
        // As in Item.SetImage, a missing file leaves an empty BitmapImage.
        BitmapImage imageSource = new();
        if (File.Exists(imagePath))
        {
            using var ms = new MemoryStream(File.ReadAllBytes(imagePath));
            imageSource.BeginInit();
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.StreamSource = ms;
            imageSource.EndInit();
        }
        Image = imageSource;
    }
}
