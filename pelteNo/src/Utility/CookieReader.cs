using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelteNo.Utility
{
    /// <summary>
    /// What the SAML page needs of the Windows internet API (WinINet and URL monikers), shared by
    /// the browser control: its user agent, the cookies of an address and the end of the session.
    /// </summary>
    public class CookieReader
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int URLMON_OPTION_USERAGENT = 0x10000001;
        private const string UserAgentMark = " pelteNo";

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData,
                                                       ref int size, int flags, IntPtr reserved);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int option, IntPtr buffer, int bufferLength);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int option, string buffer, int bufferLength, int reserved);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int ObtainUserAgentString(int option, StringBuilder userAgent, ref int size);

        /// <summary>
        /// Marks the browser's user agent as this client's, for the identity provider.
        /// </summary>
        public void ChangeUserAgent()
        {
            int size = 512;
            StringBuilder agent = new StringBuilder(size);
            if (ObtainUserAgentString(0, agent, ref size) != 0)
            {
                return;
            }
            string userAgent = agent.ToString();
            if (!userAgent.EndsWith(UserAgentMark))
            {
                userAgent += UserAgentMark;
            }
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, userAgent, userAgent.Length, 0);
        }

        /// <summary>
        /// All cookies of the address, the HttpOnly ones included, as "name=value; ..."; empty when
        /// there are none.
        /// </summary>
        public string GetCookie(string url)
        {
            int size = 0;
            if (!InternetGetCookieEx(url, null, null, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) || size <= 0)
            {
                return string.Empty;
            }
            StringBuilder cookie = new StringBuilder(size);
            if (!InternetGetCookieEx(url, null, cookie, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
            {
                return string.Empty;
            }
            return cookie.ToString();
        }

        /// <summary>
        /// Ends the browser session, dropping its session cookies and cached sign-in.
        /// </summary>
        public void ClearCache()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
    }
}
