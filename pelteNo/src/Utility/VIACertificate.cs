/*
 * Shows a certificate from a Windows certificate store in the system certificate dialog. The
 * certificate is found by issuer name and by a serial number whose two-character groups arrive in
 * reverse order.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace pelteNo.Utility
{
    class VIACertificate
    {
        private static VIACertificate _instance;
        public static VIACertificate Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VIACertificate();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Opens the store only if it already exists, filters by issuer and then by serial, and
        /// logs whichever filter found nothing. Each remaining match is displayed with the given
        /// window as owner; with no match, nothing is shown.
        /// </summary>
        public void ShowCertificateInfo(System.Security.Cryptography.X509Certificates.StoreLocation loc, System.IntPtr wnd, String issuer,  String serialNumber)
        {
            String serial = StringReverse(serialNumber);
            
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Selected certificate - issuer: " +
                        issuer + ", serial number: " + serial);
            
            X509Store store = new X509Store(loc);
           
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certCollection = store.Certificates;

            X509Certificate2Collection IssuerCol = certCollection.Find(X509FindType.FindByIssuerName, issuer, false);
            X509Certificate2Collection serCol = IssuerCol.Find(X509FindType.FindBySerialNumber, serial, false);
            
            if (serCol.Count == 0)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Failed to get the certificate using the serial numner - " + serial);
            }
            if (IssuerCol.Count == 0)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Failed to get the certificate using issuer name - " + issuer);
            }

            X509Certificate2Enumerator enumerator = serCol.GetEnumerator();       
            while (enumerator.MoveNext())
            {
                X509Certificate2 x509 = enumerator.Current;
                try
                {
                    X509Certificate2UI.DisplayCertificate(x509, wnd);
                    // Releases the certificate's resources after the dialog closes.
                    x509.Reset();
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // A CryptographicException from display is written to the console, and the
                    // loop goes on to the next match.
                    System.Console.WriteLine("Information could not be written out for this certificate.");
                }
            }
 
        }
     
        /// <summary>
        /// Reverses the order of two-character groups: "A1B2C3" becomes "C3B2A1". An empty string
        /// comes back empty, and a null one throws NullReferenceException.
        /// </summary>
        private string StringReverse(string serialNumber)
        {
            char[] c = serialNumber.ToCharArray();
            for (int i = 0, j = serialNumber.Length - 1; i < j - 1; i += 2, j -= 2)
            {
                c[i] = serialNumber[j - 1];
                c[i + 1] = serialNumber[j];
                c[j - 1] = serialNumber[i];
                c[j] = serialNumber[i + 1];
            }
            return new string(c);
        }
    }
}
