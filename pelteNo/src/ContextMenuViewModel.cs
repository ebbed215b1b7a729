/*
 * Exposes a tray app status object and a status text for binding; the text getter returns
 * "Connected" whatever value the setter last stored.
 */
namespace pelteNo
{
    public class ContextMenuViewModel
    {
        private string appStatus;
        private ISystemTrayAppStatus test;
        public ISystemTrayAppStatus TestTray
        {
            get
            {
                return test;
            }
        }

        public string AppStatus
        {
            get
            {
                return "Connected";
            }
            set
            {
                appStatus = value;
            }
        }
    }
}
