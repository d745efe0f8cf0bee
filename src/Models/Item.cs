/*
 * An observable item model whose ids, localized names, image file names and tracking flag are
 * meant to be stored as JSON. The checked flag, loaded images and list of selecting players are
 * UI-only state. SetImage and SetImageEmpty read an image file into memory and turn the bytes into
 * a bitmap through ToImage. Name picks one of the two localized names at read time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameItemTracker.Models;

public partial class Item : ObservableObject
{
    [ObservableProperty]
    private string id;
    [ObservableProperty]
    private string name_RU;
    [ObservableProperty]
    private string name_EN;
    [ObservableProperty]
    private string imageName;
    [ObservableProperty]
    private string imageNameEmpty;
    [ObservableProperty]
    private bool isTracking;
    [JsonIgnore]
    [ObservableProperty]
    private bool isChecked;
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource image;
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource imageEmpty;

    [JsonIgnore]
    public ObservableCollection<Player> SelectByPlayers { get; set; } = [];
    public string Name
    {
        get
        {
            // Only an exact "ru-RU" UI culture selects Name_RU; every other culture, including
            // plain "ru", falls back to Name_EN.
            return System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ru-RU" ? Name_RU : Name_EN;
        }
    }
    public void SetImage(string imagePath)
    {
        BitmapImage imageSource = new();
        // A missing file leaves the empty, never-initialized BitmapImage in place, so Image is
        // never set to null here.
        if (File.Exists(imagePath))
        {
            imageSource = ToImage(File.ReadAllBytes(imagePath));
        }
        Image = imageSource;
    }
    public void SetImageEmpty(string imagePath)
    {
        BitmapImage imageSource = new();
        if (File.Exists(imagePath))
        {
            imageSource = ToImage(File.ReadAllBytes(imagePath));
        }
        ImageEmpty = imageSource;
    }
    private BitmapImage ToImage(byte[] array)
    {
        using var ms = new MemoryStream(array);
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad decodes all pixels during EndInit, so the using can dispose the MemoryStream once
        // ToImage returns.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = ms;
        image.EndInit();
        return image;
    }
}
