/*
 * Decides whether a shadow is shown from a multi-binding of three values in fixed order: a
 * minimize-on-connect flag, a connected flag and the application state. It returns a bool, true to
 * show and false to collapse.
 */
using System;
using System.Windows.Data;
using System.Windows;
using pelteNo.View;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.Converter
{
    class ShadowVisibilityConv : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values == null)
                    return null;

                bool retVal = true; // Return True to make it visible, else collapse
                bool isConnected          = false;
                // Missing or unset entries make these casts throw, which the catch turns into
                // null.
                bool minimizeOnConnect    = (bool)values[0];
                isConnected               = (bool)values[1];
                APPLICATION_STATE appState = (APPLICATION_STATE)values[2];

                // Only the connected and disconnected states can collapse the shadow; all others
                // return true.
                switch(appState)
                {
                    // E.g. AS_DISCONNECTED with minimizeOnConnect false gives false; with true it
                    // stays visible whatever isConnected holds.
                    case APPLICATION_STATE.AS_DISCONNECTED:
                        if (minimizeOnConnect == false)
                            retVal = false;     // Collapse
                        break;
                    // While connected, the shadow follows the connected flag alone.
                    case APPLICATION_STATE.AS_CONNECTED:
                        if (isConnected == false)
                            retVal = false;     // Collapse
                        break;
                    default:
                        // Retain the default value
                        break;
                }

                return retVal;
            }
            catch (Exception e)
            {
                Logger.DebugPrint(LOG_LEVEL.LOG_WARN, DEBUG_FLAGS.LL_ALL, string.Format("Exception occurred while converting the shadow visibility, {0}", e.Message), "C:\\Code\\arubabuild\\agent_windows\\src\\anui\\pelteNo\\Converter\\MainPageConverters.cs", "Convert", 688);
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
