/*
 * Derives the VPN button's header, description and progress flag from the application state in one
 * switch, then returns whichever the parameter names: "Header" and "Description" give strings,
 * "Progress" a boxed bool.
 */
using System;
using System.Windows.Data;
using System.Windows;
using pelteNo.View;

namespace pelteNo.Converter
{
    class VPNButtonContentConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// This function is used to convert for VPNButoon Content header and description and progressing storyboard 
        /// based on APPLICATION_STATE.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null state yields null before the unboxing cast.
            if (value == null)
                return null;

            // The value must unbox to APPLICATION_STATE; any other non-null type throws here.
            APPLICATION_STATE state = (APPLICATION_STATE)value;
            string header = null;
            string description = null;
            // Stays false unless the state is connecting or disconnecting, the two transitional
            // states.
            bool progress = false;

            switch (state)
            {
                case APPLICATION_STATE.AS_NOPROFILE:
                    header = "NO VPN PROFILE";
                    description = "CLICK TO DOWNLOAD";
                    break;
                // E.g. AS_CONNECTING with "Header" returns "VPN CONNECTING" and with "Progress"
                // returns true.
                case APPLICATION_STATE.AS_CONNECTING:
                    progress = true;
                    header = "VPN CONNECTING";
                    description = "Please Wait...";
                    break;
                case APPLICATION_STATE.AS_CONNECTED:
                    progress = false;
                    header = "VPN CONNECTED";
                    description = "CLICK TO DISCONNECT";
                    break;
                case APPLICATION_STATE.AS_DISCONNECTING:
                    progress = true;
                    header = "VPN DISCONNECTING";
                    description = "Please Wait...";
                    break;
                case APPLICATION_STATE.AS_DISCONNECTED:
                    progress = false;
                    header = "VPN DISCONNECTED";
                    description = "CLICK TO CONNECT";
                    break;
                // Unlisted states such as AS_DETECTING leave header and description null and
                // progress false.
                default:
                    break;
            }

            // A null or unrecognised parameter matches none of the three names and the method
            // returns null.
            if ("Header" == (String)parameter)
                return header;
            if ("Description" == (String)parameter)
                return description;
            if ("Progress" == (String)parameter)
                return progress;

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
