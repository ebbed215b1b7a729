using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// The gateway's banner, agreed to or not before the connection goes on.
    /// </summary>
    class BannerPageViewModel : BasePageViewModel
    {
        private string _bannerText;

        public BannerPageViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            MngdComponent.Instance.BannerHandler = text => { BannerText = text; };
        }

        public string BannerText
        {
            get { return _bannerText; }
            set { _bannerText = value; OnPropertyChanged("BannerText"); }
        }

        public override string Name
        {
            get { return "Banner"; }
        }

        public override string LeftBtnName
        {
            get { return "Disagree"; }
        }

        public override string RightBtnName
        {
            get { return "Agree"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageBanner; }
        }

        public override void OnRightCmd()
        {
            MngdComponent.Instance.OnBannerAgree(true);
        }

        public override void OnLeftCmd()
        {
            MngdComponent.Instance.OnBannerAgree(false);
        }
    }
}
