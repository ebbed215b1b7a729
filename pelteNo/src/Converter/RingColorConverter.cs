/*
 * Chooses a ring colour, opacity or shadow colour from the application state. The parameter
 * "RingOne" selects the first palette and any other brush request the second; "Opacity" and
 * "Shadow" return a double or a colour string instead of a brush, all from the same state switch.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using pelteNo.View;
using System.Windows.Media.Animation;

namespace pelteNo.Converter
{
    class RingColorConverter : IValueConverter
    { 
        /// <summary>
        /// Each palette holds one colour per state group, indexed 0 no profile or detecting, 1
        /// connected, 2 disconnected, 3 connecting, 4 disconnecting; entries are colour names or
        /// #RRGGBB hex accepted by ColorFromName.
        /// </summary>
        static string[] RingOne = new string[5] { "Black", "#1BB930", "#AAAAAA", "#FFFFFF", "#AAAAAA" };
        static string[] RingTwo = new string[5] { "Black", "#1BB930", "#AAC082", "#1BB930", "#3C424E" };

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if(value == null)
                    return null;

                APPLICATION_STATE state = (APPLICATION_STATE)value;
                string[] color = null;
                // Defaults for states the switch does not list: a white brush, full opacity and a
                // black shadow.
                Color resultColor = Colors.White;
                double resultOpacity = 1;
                string resultshadow = "Black";

                // "Opacity" and "Shadow" also land on RingTwo, which has no effect since only the
                // brush uses the palette.
                if (parameter.ToString() == "RingOne")
                    color = RingOne;
               else
                    color = RingTwo;

                switch (state)
                {
                    case APPLICATION_STATE.AS_NOPROFILE:
                    case APPLICATION_STATE.AS_DETECTING:
                        // No profile and detecting share index 0 at half opacity; e.g. RingOne
                        // gives a black brush at 0.5.
                        resultColor = ColorFromName(color[0]);
                        resultOpacity = 0.5;
                        break;

                    case APPLICATION_STATE.AS_CONNECTED:
                        resultColor = ColorFromName(color[1]);
                        resultshadow = "#00bf00";
                        break;

                    case APPLICATION_STATE.AS_DISCONNECTED:
                        resultColor = ColorFromName(color[2]);
                        resultOpacity = 0.5;
                        break;

                    case APPLICATION_STATE.AS_CONNECTING:
                        resultColor = ColorFromName(color[3]);
                        resultshadow = "#00bf00";
                        break;

                    case APPLICATION_STATE.AS_DISCONNECTING:
                        resultColor = ColorFromName(color[4]);
                        break;

                    default:
                        break;
                }
                if (parameter.ToString() == "Opacity")
                    return resultOpacity;
                else if (parameter.ToString() == "Shadow")
                    return resultshadow;
                else
                    return new SolidColorBrush(resultColor);

            }
            catch (Exception e)
            {
                // A null parameter or a value that is not an APPLICATION_STATE ends here, and the
                // binding gets null.
                Utility.Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_INFO, VIAPluginBridge.DEBUG_FLAGS.LL_ALL, string.Format("WARNING: {0}", e.Message), "", "RingColorConverter::Convert", 231);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static Color ColorFromName(string colorName)
        {
            return (Color)ColorConverter.ConvertFromString(colorName);
        }
        #endregion
    }

}
