/*
 * Builds the logo image for a bound file path, using that path when the file exists and the image
 * path from the shared app state otherwise; if building either fails, it logs the error and falls
 * back to a logo packed into the application's resources.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using VIAPluginBridge;
using pelteNo.View;
using pelteNo.Utility;

namespace pelteNo.Converter
{
    /// <summary>
    ///  This is used to show the OEM logo if available
    /// </summary>
    public class OemLogoConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ViaAppState appState = ViaAppState.GetInstance;
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();

                //Check if OEM logo is missing, use agent's image
                if (!System.IO.File.Exists((string)value))
                {
                    bitmap.UriSource = new Uri(appState.GetImageFilePath());
                }
                else
                {
                    bitmap.UriSource = new Uri((string)value);
                }
                // OnLoad reads the whole image during EndInit, so the file is not kept open after
                // the bitmap is returned.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;

                //Do not cache the images
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception e)
            {
                // A non-string value, an invalid fallback path or an unreadable file all end here;
                // the packed logo is built with the same load options.
                Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.LL_ALL, string.Format("Exception occurred while creating bitmap, {0} Loading image of application binary", e.Message), "", "OemLogoConverter::Convert", 418);
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/anuacui;component/Images/via_logo.png", UriKind.Absolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.EndInit();
                // An error while loading the packed logo itself is not caught and leaves this
                // method.
                return bitmap;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
