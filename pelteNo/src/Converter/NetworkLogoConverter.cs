/*
 * Turns a network trustiness, tunnel type or security type value into either a caption or a
 * single-letter logo string for the view. The parameter names the pair:
 * "NetworkType"/"NetworkLogo", "TunnelType"/"TunnelLogo" or "SecurityType"/"SecurityLogo". Each
 * branch casts the value to the matching enum, fills both strings in one switch and then returns
 * the one the parameter asks for.
 */
using System;
using System.Windows.Data;
using VIAPluginBridge;

namespace pelteNo.Converter
{
    class NetworkLogoConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String networktype = null;
            String Logo =   null;
            // A null value yields null before any cast is tried.
            if (value == null)
            { return null; }
            // The parameter decides which enum the value is cast to, so the value's type has to
            // match the parameter family.
            if ((String)parameter == "NetworkType" || (String)parameter == "NetworkLogo")
            {
                switch ((NETWORK_TRUSTINESS)value)
                {
                    case NETWORK_TRUSTINESS.NETWORK_UNKNOWN:
                        {
                            networktype = "UNKNOWN NETWORK";
                            Logo  = "C";
                        }
                        break;
                    case NETWORK_TRUSTINESS.NETWORK_TRUSTED:
                        {
                            networktype = "TRUSTED NETWORK";
                            Logo = "A";
                        }
                        break;
                    case NETWORK_TRUSTINESS.NETWORK_UNTRUSTED:
                        {
                            networktype = "UNTRUSTED NETWORK";  
                            Logo = "B";
                        }
                        break;
		            // While the network is still being detected there is a caption but no logo, so
		            // the logo binding receives null.
		            case NETWORK_TRUSTINESS.NETWORK_WAIT:
			            {
				            networktype = "DETECTING NETWORK";
				            Logo = null; 
			            }
			            break;
                    // Enum values not listed leave both strings null, so either parameter of the
                    // pair returns null.
                    default:
                        break;
                }
                if ((string)parameter == "NetworkType")
                    return networktype;
                else 
                    return Logo;
            }
            else if ((String)parameter == "TunnelType" || (String)parameter == "TunnelLogo")
            {
                switch ((NET_TUNNEL_TYPE)value)
                {
                    case NET_TUNNEL_TYPE.SPLIT_TUNNEL:
                        {
                            // The embedded line break splits the caption over two lines, e.g.
                            // FULL_TUNNEL with "TunnelType" shows "FULL" above " TUNNEL".
                            networktype = "SPLIT\n TUNNEL";
                            Logo  = "G";
                        }
                        break;
                    case NET_TUNNEL_TYPE.FULL_TUNNEL:
                        {
                            networktype = "FULL\n TUNNEL";
                            Logo = "H";
                        }
                        break;
                    default:
                        break;
                }
                // Inside this branch any parameter other than "TunnelType" can only be
                // "TunnelLogo", so the else returns the logo.
                if ((string)parameter == "TunnelType")
                    return networktype;
                else 
                    return Logo;
            }
            else if ((string)parameter == "SecurityType" || (string)parameter == "SecurityLogo")
            {
                switch((SECURITY_TYPE)value)
                {
                    case SECURITY_TYPE.SECURITY_SSL:
                        {
                            networktype = "SSL SECURITY";
                            Logo  = "F";
                        }
                        break;
                    case SECURITY_TYPE.SECURITY_IPSEC:
                        {
                            networktype = "IPSEC SECURITY";
                            Logo = "E";
                        }
                        break;
                    default:
                        break;
                }
                if ((string)parameter == "SecurityType")
                    return networktype;
                else
                    return Logo;
            }
            // Parameters outside the six recognised names return null without casting the value.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
