using System.Windows.Input;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// The Log tab of the settings: clear the logs, or send them.
    /// </summary>
    class LogViewModel : ISettingPage
    {
        /// <summary>
        /// Both commands are built on the first read of their property and then reused, so every
        /// binding gets the same instance.
        /// </summary>
        private ICommand _clearLogsCmd;
        private ICommand _sendLogsCmd;

        public string Name
        {
            get { return "Log"; }
        }

        public string Logo
        {
            get { return "3"; }
        }

        public string AccessibleName
        {
            get { return "Log Image"; }
        }

        public ICommand ClearLogsCmd
        {
            get
            {
                if (_clearLogsCmd == null)
                {
                    // Unlike the view model commands that take a CanExecute delegate, this one is
                    // built with the action only.
                    _clearLogsCmd = new DelegateCommand(p =>
                    {
                        Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.VIA_APP, "User cleared the logs");
                        MngdComponent.Instance.ClearLogs();
                    });
                }
                return _clearLogsCmd;
            }
        }

        public ICommand SendLogsCmd
        {
            get
            {
                if (_sendLogsCmd == null)
                {
                    _sendLogsCmd = new DelegateCommand(p =>
                    {
                        Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.VIA_APP, "User sent the logs");
                        MngdComponent.Instance.SendLogs();
                    });
                }
                return _sendLogsCmd;
            }
        }
    }
}
