/*
 * Two WPF binding converters turn network and plugin state into a WINDOW_STATE_CHANGE value that
 * tells the main window to hide, show or stay as it is. One reads a single network trust value.
 * The other combines the always-minimized setting with the plugin state. Both start from
 * WSC_NO_CHANGE and override it only for specific states, and neither supports converting back.
 */
using VIAPluginBridge;

namespace pelteNo.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using pelteNo.Utility;
    using pelteNo.View;

    internal class NetworkTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null input returns null rather than any window state, so the binding target gets
            // no instruction.
            if (value == null) { return null; }

            Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "NetworkTypeVisibilityConverter");

            WINDOW_STATE_CHANGE retState = WINDOW_STATE_CHANGE.WSC_NO_CHANGE;

            // The value must be a boxed NETWORK_TRUSTINESS or the cast throws; only
            // NT_NETWORK_TRUSTED hides the window, and every other trust level leaves
            // WSC_NO_CHANGE.
            if (((NETWORK_TRUSTINESS)value) == NETWORK_TRUSTINESS.NT_NETWORK_TRUSTED)
            {
                Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "Trust Network Detected, Hide UI");
                retState = WINDOW_STATE_CHANGE.WSC_HIDE;
            }

            Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, string.Format("NetworkTypeVisibility - {0} the main window", retState));

            return retState;
        }
        /// <summary>
        /// ConvertBack throws, so bindings that use this converter must not write back to their
        /// source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class WindowVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) { return null; }
            
            Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "IsAppAlwaysMinimized - Inside Windows Visiblity Converter");
            WINDOW_STATE_CHANGE retState = WINDOW_STATE_CHANGE.WSC_NO_CHANGE;
            // values[0] must be the always-minimized bool and values[1] the ViaPluginState, in
            // that order, or the unboxing casts throw.
            bool isAlwaysMinimized= (bool)values[0];
            ViaPluginState currState = (ViaPluginState)values[1];
            // PLUGIN_BLOCKED_TEMPORARILY shows the window whichever branch runs, so the user can
            // respond. Otherwise an always-minimized app is hidden and a normal app keeps
            // WSC_NO_CHANGE. For example, false with any other state gives WSC_NO_CHANGE, while
            // true with that same state gives WSC_HIDE.
            if (isAlwaysMinimized)
            {
                if (currState==ViaPluginState.PLUGIN_BLOCKED_TEMPORARILY)
                {
                    // User pressed Connect Button
                    Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "IsAppAlwaysMinimize, Show UI for user input");
                    retState = WINDOW_STATE_CHANGE.WSC_SHOW;
                }
                else
                {
                    // agent falls back to hidden state
                    Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "IsAppAlwaysMinimize, Hide UI");
                    retState = WINDOW_STATE_CHANGE.WSC_HIDE;
                }
            }
            else 
            {
                if (currState == ViaPluginState.PLUGIN_BLOCKED_TEMPORARILY)
                {
                    Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, "Plugin state blocked, show UI for user input");
                    retState = WINDOW_STATE_CHANGE.WSC_SHOW;
                }
            }

            Logger.DebugPrint(LOG_LEVEL.L_INFO, DEBUG_FLAGS.DBG_UI_DEBUG_FLAGS, string.Format("IsAppAlwaysMinimize - {0} the main window", retState));

            return retState;
        }
        /// <summary>
        /// This throws like its single-value counterpart, so only one-way multi-bindings can use
        /// this converter.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
