/*
 * Picks the tray icon's tooltip text for the current application state; each text names the action
 * offered in that state, such as "Disconnect" while connected.
 */
using System;
using System.Windows.Data;
using System.Windows;
using pelteNo.View;

namespace pelteNo.Converter
{
    class TrayIconContentConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// This function is used to convert tollTip for Tray Icon
        /// based on APPLICATION_STATE.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null state yields null; a non-null value must unbox to APPLICATION_STATE or the
            // cast throws.
            if (value == null)
                return null;

            APPLICATION_STATE state = (APPLICATION_STATE)value;
            string result = null;

            // Only five states have text; AS_DETECTING and any other state fall to default and
            // return null.
            switch (state)
            {
                case APPLICATION_STATE.AS_NOPROFILE:
                    result = "No VPN Profile To Connect";
                    break;
                // Connecting and disconnecting offer to cancel the operation in progress rather
                // than start a new one.
                case APPLICATION_STATE.AS_CONNECTING:
                    result = "Cancel Connecting";
                    break;
                case APPLICATION_STATE.AS_CONNECTED:
                    result = "Disconnect";
                    break;
                case APPLICATION_STATE.AS_DISCONNECTING:
                    result = "Cancel Disconnecting";
                    break;
                case APPLICATION_STATE.AS_DISCONNECTED:
                    result = "Connect";
                    break;
                default:
                    break;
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
