using System.Runtime.CompilerServices;
using VIAPluginBridge;

namespace pelteNo.Utility
{
    /// <summary>
    /// Writes the GUI's log lines into the plugin's log through IViaPlugin.DebugPrint, with the
    /// caller's file, member and line.
    /// </summary>
    public static class Logger
    {
        private static IViaPlugin _viaPlugin;

        public static void InitLogger()
        {
            _viaPlugin = PluginFactory.GetViaPlugInterface();
        }

        public static void CloseLogger()
        {
            if (_viaPlugin != null)
            {
                _viaPlugin.CloseLog();
            }
        }

        public static void DebugPrint(LOG_LEVEL level, DEBUG_FLAGS flag, string message,
                                      [CallerFilePath] string file = "",
                                      [CallerMemberName] string function = "",
                                      [CallerLineNumber] int line = 0)
        {
            // Lines logged before InitLogger, by converters or singletons, go to the same plugin.
            if (_viaPlugin == null)
            {
                InitLogger();
            }
            _viaPlugin.DebugPrint((uint)level, (uint)flag, file, function, line, message);
        }
    }
}
