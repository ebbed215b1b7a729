using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace pelteNo.Utility
{
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, int statusCode)
        {
            Url = url;
            StatusCode = statusCode;
        }

        public string Url { get; private set; }
        /// <summary>
        /// The HTTP status or the WinINet error of the failed navigation.
        /// </summary>
        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// A WebBrowser that also raises the browser's NavigateError event, which the Windows Forms
    /// control does not expose: it connects its own sink to the browser's DWebBrowserEvents2.
    /// </summary>
    public class ANWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie _cookie;
        private WebBrowserEventSink _sink;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        /// <summary>
        /// Set by the page when a navigation failed and an error page is to replace the document.
        /// </summary>
        public bool PageLoadError { get; set; }

        protected override void CreateSink()
        {
            base.CreateSink();
            _sink = new WebBrowserEventSink(this);
            _cookie = new AxHost.ConnectionPointCookie(this.ActiveXInstance, _sink, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (_cookie != null)
            {
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            if (NavigateError != null)
            {
                NavigateError(this, e);
            }
        }

        private class WebBrowserEventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private ANWebBrowser _browser;

            public WebBrowserEventSink(ANWebBrowser browser)
            {
                _browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                _browser.OnNavigateError(new WebBrowserNavigateErrorEventArgs((string)url, (int)statusCode));
            }
        }
    }

    /// <summary>
    /// The browser's event interface; only NavigateError (dispatch id 271) is taken.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
                           [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }
}
