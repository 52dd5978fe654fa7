using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace GifImageCube
{
    public partial class Login : ChildWindow
    {
        public event EventHandler<EventArgs> MessageBoxChange;
        public bool _bIsNeedResetLogin = true;
        public string strValue = "";

        public Login()
        {
            InitializeComponent();
            this.Title = (App.Current as App)._ResourcesStrins.strLoginTitle;
            lblUserName.Text = (App.Current as App)._ResourcesStrins.strUserName;
            lblPassword.Text = (App.Current as App)._ResourcesStrins.strPassword;
            btnOK.Content = (App.Current as App)._ResourcesStrins.strOK;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty user name or password is refused here with a message, and nothing is sent.
            if (txtUserName.Text.Length == 0)
            {
                lblMessage.Text = (App.Current as App)._ResourcesStrins.strEnterUserName;
                return;
            }
            if (txtPassword.Password.Length == 0)
            {
                lblMessage.Text = (App.Current as App)._ResourcesStrins.strEnterPassword;
                return;
            }
            // Both values are URL-escaped, so an '&' or '=' in a password cannot split the form
            // fields.
            string strPostData = string.Format("username={0}&password={1}", Uri.EscapeDataString(txtUserName.Text), Uri.EscapeDataString(txtPassword.Password));
            WebClient webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            webClient.UploadStringAsync(new Uri("http://www.gallery-host.example/social-galleries/index.php/login2/"), strPostData);
        }

        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Result is read only when Error is null, as reading it after a failed request throws;
            // only the exact body "success" counts.
            bool bIsSuccess = e.Error == null && e.Result == "success";
            if (bIsSuccess)
            {
                // Data.txt is replaced on every successful login.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("Data.txt", FileMode.Create, store)))
                {
                    writer.Write("UserName=" + txtUserName.Text + ";Password=" + txtPassword.Password + ";");
                }
                strValue = (App.Current as App)._ResourcesStrins.strLoginSuccess;
            }
            else
            {
                strValue = (App.Current as App)._ResourcesStrins.strLoginFail;
            }
            // Both fields are set before MessageBoxChange is raised, so its handlers already see
            // the outcome.
            _bIsNeedResetLogin = !bIsSuccess;
            if (MessageBoxChange != null)
            {
                MessageBoxChange(this, EventArgs.Empty);
            }
            // Setting DialogResult closes the window, so this comes last.
            this.DialogResult = bIsSuccess;
        }
    }
}
