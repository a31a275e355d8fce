using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// Loads the program's images by name. An image file of that name beside the program is loaded;
/// the program ships none but its icon, so any other name gives a blank placeholder image.
/// </summary>
internal static class ImageLoader
{
    private static readonly Lazy<ImageSource> Placeholder = new Lazy<ImageSource>(() =>
    {
        BitmapSource image = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
        image.Freeze();
        return image;
    });

    public static ImageSource Load(string name)
    {
        string path = Path.Combine(AppContext.BaseDirectory, name);
        return File.Exists(path) ? BitmapFrame.Create(new Uri(path)) : Placeholder.Value;
    }

    /// <summary>
    /// The text in a fixed-width font.
    /// </summary>
    public static TextBlock ToMonospacedText(string text)
    {
        return new TextBlock() { Text = text, FontFamily = new FontFamily("Consolas") };
    }
}
