using System;
using System.IO;
using System.Reflection;
using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// The About tab: the logos, the program's version and its documents.
    /// </summary>
    class AboutViewModel : ISettingPage
    {
        public string Name
        {
            get { return "About"; }
        }

        public string Logo
        {
            get { return "1"; }
        }

        public string AccessibleName
        {
            get { return "About Image"; }
        }

        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// An OEM logo installed beside the program; OemLogoConverter shows the agent's own logo
        /// where there is none.
        /// </summary>
        public string OemLogoPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "oem_logo.png"); }
        }

        public string AgentLogoPath
        {
            get { return ViaAppState.GetInstance.GetImageFilePath(); }
        }

        /// <summary>
        /// The licence and privacy documents installed beside the program.
        /// </summary>
        public Uri EulaUri
        {
            get { return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EULA.txt")); }
        }

        public Uri PrivacyUri
        {
            get { return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Privacy.txt")); }
        }
    }
}
