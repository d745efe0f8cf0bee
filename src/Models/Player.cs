/*
 * An observable player model whose avatar is stored as a base64 string in Picture. Image decodes
 * that string into a fresh bitmap on every read. Because of NotifyPropertyChangedFor, any change
 * to Picture also raises a change for Image. IsCurrentPlayer is kept out of JSON.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameItemTracker.Models;

public partial class Player : ObservableObject
{
    [ObservableProperty]
    private string id;
    [ObservableProperty]
    private string nickName;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Image))]
    private string picture;
    [ObservableProperty]
    [property: JsonIgnore]
    private bool isCurrentPlayer;
    [JsonIgnore]
    public ImageSource Image
    {
        get
        {
            // A null or empty Picture yields no image instead of an error; a non-base64 string
            // makes Convert.FromBase64String throw FormatException.
            if (string.IsNullOrEmpty(Picture))
            {
                return null;
            }
            return ToImage(Convert.FromBase64String(Picture));
        }
    }
    private BitmapImage ToImage(byte[] array)
    {
        using var ms = new MemoryStream(array);
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the bitmap stays usable after the
        // MemoryStream is disposed.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = ms;
        image.EndInit();
        return image;
    }
}
