using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// Shown from the start until the engine answers the initialisation.
    /// </summary>
    class InitializingViewModel : BasePageViewModel
    {
        public InitializingViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
        }

        public override string Name
        {
            get { return "Initializing"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageInit; }
        }
    }
}
