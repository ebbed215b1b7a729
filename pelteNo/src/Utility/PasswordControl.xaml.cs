using System.Security;
using System.Windows.Controls;

namespace pelteNo.Utility
{
    /// <summary>
    /// A PasswordBox handed to the page commands as their parameter; the password never leaves it
    /// as plain text.
    /// </summary>
    public partial class PasswordControl : UserControl, IGetPassword
    {
        public PasswordControl()
        {
            InitializeComponent();
        }

        public SecureString Password
        {
            get { return passwordBox.SecurePassword; }
        }

        public void ClearContents()
        {
            passwordBox.Clear();
        }
    }
}
