/*
 * A one-way WPF binding converter that turns an IMediaItem into something an Image can show.
 * Images are loaded from their Uri into a BitmapImage, video and audio items reuse their
 * BigThumbnail, and any other media type gives null. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using Cyrofen.GoldenGate.PluginCommon;

using System.Drawing;
using System.Windows.Interop;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;

namespace Cyrofen.GoldenGate.Share.Email
{
    class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IMediaItem iitem = value as IMediaItem;
            BitmapImage img = new BitmapImage();
            switch (iitem.MediaType)
            {
                case MediaType.Image:
                    img.BeginInit();
                    // OnLoad decodes the whole image at EndInit, so the bitmap does not keep
                    // reading from its source afterwards.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = new Uri(iitem.Uri);
                    img.EndInit();
                    return img;
                case MediaType.Video:
                    return iitem.BigThumbnail;                    
                case MediaType.Audio:
                    return iitem.BigThumbnail;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }    
}
