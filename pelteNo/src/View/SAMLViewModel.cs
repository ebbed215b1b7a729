using System;
using System.Windows.Input;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// The SAML sign-in the engine asks for. The page sets NavigateHandler when it loads and posts
    /// the request through it; its result is answered to the engine as XAuth details.
    /// </summary>
    class SAMLViewModel : BasePageViewModel
    {
        private Action<string, string, string, string> _navigateHandler;
        private bool _isRequestPending;
        private bool _isPageError;
        private ICommand _retryCmd;

        public SAMLViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            MngdComponent.Instance.SAMLRequestHandler = (url, urlResult, controller, postData) =>
            {
                URL = url;
                URLResult = urlResult;
                Controller = controller;
                PostData = postData;
                _isRequestPending = true;
                Navigate();
            };
        }

        public string URL { get; set; }
        public string URLResult { get; set; }
        public string Controller { get; set; }
        public string PostData { get; set; }

        public bool IsPageError
        {
            get { return _isPageError; }
            set { _isPageError = value; OnPropertyChanged("IsPageError"); }
        }

        /// <summary>
        /// A request that came before the page loaded is posted as soon as the page sets this.
        /// </summary>
        public Action<string, string, string, string> NavigateHandler
        {
            get { return _navigateHandler; }
            set { _navigateHandler = value; Navigate(); }
        }

        /// <summary>
        /// Posts the sign-in again after a page error.
        /// </summary>
        public ICommand RetryCmd
        {
            get
            {
                if (_retryCmd == null)
                {
                    _retryCmd = new DelegateCommand(p => { _isRequestPending = true; Navigate(); });
                }
                return _retryCmd;
            }
        }

        private void Navigate()
        {
            if (_isRequestPending && _navigateHandler != null)
            {
                _isRequestPending = false;
                _navigateHandler(URL, URLResult, Controller, PostData);
            }
        }

        /// <summary>
        /// result 0 is a sign-in with the user and the token read from the cookie; any other value
        /// cancels it.
        /// </summary>
        public void SAMLFlowCompleted(int result, string user, string token)
        {
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.CLIENT, string.Format("SAML flow completed with {0}", result));
            _isRequestPending = false;
            MngdComponent.Instance.SendXAuthDetails((int)(result == 0 ? XAuthReaction.XAuth_Respond : XAuthReaction.XAuth_Cancel), user, token);
            ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
        }

        public override string Name
        {
            get { return "Sign In"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageSAML; }
        }
    }
}
