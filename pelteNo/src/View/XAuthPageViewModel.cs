/*
 * Drives the extended authentication (XAuth) page. The user name is stored on the shared
 * UserProfile singleton, and the password is read from the view through IGetPassword. The user's
 * answer, respond with credentials or cancel, goes to the managed component through
 * SendXAuthDetails.
 */
using System;
using pelteNo.Utility;
using System.Windows.Input;
using System.Security;
using System.Runtime.InteropServices;
using VIAPluginBridge;

namespace pelteNo.View
{
    public class XAuthPageViewModel : BasePageViewModel
    {
        private ICommand _cmdProceed;
        private ICommand _cmdCancelXauth;
        private UserProfile _userDetails;
        private string _userName;

        /// <summary>
        /// Reads and writes go straight through to UserProfile.GetInstance, so every page that uses
        /// that singleton sees the same name.
        /// </summary>
        public string UserName
        {
            get
            {
                return UserProfile.GetInstance.UserName;
            }
            set
            {
                UserProfile.GetInstance.UserName = value;
                OnPropertyChanged("UserName");
            }
        }
        public UserProfile UserDetails
        {
            get { return _userDetails; }
        }
        
        public ICommand CmdCancelXAuth
        {
            get
            {
                if (_cmdCancelXauth == null)
                {
                    _cmdCancelXauth = new DelegateCommand(
                   p => OnCancelAuthCommand());
                }
                return _cmdCancelXauth;
            }
            set
            {
                _cmdCancelXauth = value;
            }
        }
        public ICommand CmdProceed
        {
            get
            {
                if (_cmdProceed == null)
                {
                    // The parameter is expected to be the view's IGetPassword; any other value
                    // leads to the password already stored on UserProfile being sent.
                    _cmdProceed = new DelegateCommand(
                   p => OnExecuteProceedCommand(p));
                }
                return _cmdProceed;
            }
            set
            {
                _cmdProceed = value;
            }
        }
        //Converts secure string password to unsecure string password
        private string ConvertToUnsecureString(SecureString securePassword)
        {
            // A null SecureString becomes an empty string rather than an exception.
            if (securePassword == null)
            {
                return string.Empty;
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // Copies the secret into unmanaged Unicode memory to read it. The finally block
                // zeroes that buffer and frees it, even if the read throws.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
        /// <summary>
        /// Returns silently if the user name is empty, or if a password container is given but
        /// empty. Otherwise it stores the converted password on UserProfile, clears the view's
        /// password box, and sends a respond reaction with the stored credentials.
        /// </summary>
        private void OnExecuteProceedCommand(object parameter)
        {
            IGetPassword passwordContainer = parameter as IGetPassword;
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.VIA_APP, "User issued execute xauth command");

            // Cannot proceed without providing username or password
            if (string.IsNullOrEmpty(UserName))
            {
                return;
            }
            else if (passwordContainer != null)
            {
                SecureString securePassword = passwordContainer.Password;
                if (securePassword.Length == 0)
                {
                    return;
                }
                else
                {
                    UserProfile.GetInstance.Password = ConvertToUnsecureString(securePassword);
                    passwordContainer.ClearContents();
                }
            }

            // The reaction enum is passed to the bridge as its integer value.
            MngdComponent.Instance.SendXAuthDetails((int)XAuthReaction.XAuth_Respond, UserProfile.GetInstance.UserName, UserProfile.GetInstance.Password);
        }

        private void OnCancelAuthCommand()
        {
            // A cancel carries no credentials, so both the name and the password are null.
            MngdComponent.Instance.SendXAuthDetails((int)XAuthReaction.XAuth_Cancel, null, null);
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.VIA_APP, "User issued cancel xauth command");
        }
        public XAuthPageViewModel(IViewModelManager vmManager) : base(vmManager) { _userDetails = UserProfile.GetInstance; }
        
        public override ViaPages PageID { get { return ViaPages.PageXAuth; } }

    }

}
