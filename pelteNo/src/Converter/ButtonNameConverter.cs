/*
 * Maps a button's name to the glyph text, font family, font size or margin that the view shows for
 * it, with the converter parameter choosing which of these is returned.
 */
using System;
using System.Windows.Data;

namespace pelteNo.Converter
{
    class ButtonNameConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// This function is used to convert Name,Font,Margin  for Setting button and VPNButton
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           // Both inputs are needed; without a value or a parameter nothing is chosen and the
           // binding gets null.
           if (value == null || parameter == null)
               return null;

           // Starts from the input text so unmatched names pass through, e.g. parameter "Name"
           // with value "Home" returns "Home"; a non-string value makes this null.
           string result = value as string;

           if (parameter.ToString() == "Name")
           {
               if (value.ToString() == "Setting")
                   result = "2";
               else if (value.ToString() == "VPN Profile")
                   result = "7";
               else if (value.ToString() == "MultiProfileController")
                   return "v";
           }
           else if (parameter.ToString() == "Font")
           {
               if (value.ToString() == "Setting")
                   result = "arubavia";
               else if (value.ToString() == "MultiProfileController")
                   return "Wingdings";
               else
                   result = "Segoe UI";
           }
           else if (parameter.ToString() == "FontSize")
           {
               // Unlike the other branches this returns a boxed int: 34 for Setting, 32 for
               // MultiProfileController, 16 for anything else.
               int size = 0;
               if (value.ToString() == "Setting")
                   size = 34;
               else if (value.ToString() == "MultiProfileController")
                   size = 32;
               else
                   size = 16;
               return size;
           }
           else if (parameter.ToString() == "Margin")
           {
               // Margin text in left,top,right,bottom order; only Setting gets the narrower right
               // margin of 8, every other name gets 18.
               if (value.ToString() == "Setting")
                   result = "0,0,8,0";
               else
                   result = "0,0,18,0";
           }
           return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
