using pelteNo.Utility;

namespace pelteNo.View
{
    public enum APPLICATION_STATE
    {
        AS_NOPROFILE,
        AS_DETECTING,
        AS_CONNECTING,
        AS_CONNECTED,
        AS_DISCONNECTING,
        AS_DISCONNECTED,
        AS_INVALID
    }

    /// <summary>
    /// The default (first) id opens the controller page in add mode.
    /// </summary>
    public enum VMMessageIds
    {
        MI_ADDCONTROLLER,
        MI_EDITCONTROLLER
    }

    /// <summary>
    /// A page shown by the main window. The main window's left and right buttons show the page's
    /// button names and run OnLeftCmd and OnRightCmd; a page without a name shows no button.
    /// </summary>
    public abstract class BasePageViewModel : PropertyChangeNotifier, IPageViewModel
    {
        protected IViewModelManager _viewModelManager;

        protected BasePageViewModel(IViewModelManager vmManager)
        {
            _viewModelManager = vmManager;
        }

        public abstract ViaPages PageID { get; }

        public virtual string Name
        {
            get { return null; }
        }

        public virtual string LeftBtnName
        {
            get { return null; }
        }

        public virtual string RightBtnName
        {
            get { return null; }
        }

        /// <summary>
        /// Set while the page was pushed over another one, which PopPage shows again.
        /// </summary>
        public bool IsPagePushed { get; set; }

        public virtual void OnLeftCmd()
        {
        }

        public virtual void OnRightCmd()
        {
        }

        public virtual void ReceiveMessage(ViewModelMessage message)
        {
        }
    }
}
