using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace GifImageCube.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// With no saved account, Generate asks for a login. The message box's first button opens
        /// the sign-up page and leaves the Login window as the only window.
        /// </summary>
        private static void ShowLoginDialog(Session session)
        {
            session.AddPictures();
            session.Run("click btnGenerate");
            session.WaitFor(() => ((UIElement)session.Page.FindName("StackMessageBox")).Visibility == Visibility.Visible);
            Assert.Equal("Please log in to your gallery account to save the GIF.", ((TextBox)session.Page.FindName("MessageBoxEx")).Text);
            Assert.Contains("navigated to http://www.gallery-host.example/social-galleries/index.php/signup in _blank", session.Run("click StackMessageBox/0", "show"));
            Assert.IsType<Login>(session.Host.Windows.Single());
        }

        /// <summary>
        /// The Login window closes whether or not the sign-in succeeds. Only the message box text
        /// tells the outcome.
        /// </summary>
        private static void SignIn(Session session, string password, string message)
        {
            session.Run("type txtUserName alice", "type txtPassword " + password, "click btnOK");
            session.WaitFor(() => !session.Host.Windows.Any());
            Assert.Equal(message, ((TextBox)session.Page.FindName("MessageBoxEx")).Text);
        }

        [Fact]
        public void SignInBeforeSaving()
        {
            using (Session session = new Session())
            {
                ShowLoginDialog(session);
                SignIn(session, "wrong", "Login Fail! Please try again");
                // After a failed sign-in, dismissing the message box reopens the Login window.
                session.Run("click StackMessageBox/0");
                Assert.IsType<Login>(session.Host.Windows.Single());

                SignIn(session, "secret", "Login Successful!");
                // A successful sign-in stores the account in isolated storage.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamReader reader = new StreamReader(store.OpenFile("Data.txt", FileMode.Open)))
                {
                    Assert.Equal("UserName=alice;Password=secret;", reader.ReadToEnd());
                }
                session.Run("click StackMessageBox/0");
                Assert.Empty(session.Host.Windows);
                // Once signed in, Generate runs without another prompt and uses the default 30
                // frames.
                Assert.Equal(30, session.Generate().FrameCount);
                Assert.DoesNotContain(session.Requests, address => address.Contains("secret"));
            }
        }

        [Fact]
        public void EmptyFieldsAreAskedFor()
        {
            using (Session session = new Session())
            {
                ShowLoginDialog(session);
                session.Run("click btnOK");
                Assert.Equal("Please Username", session.Find<TextBlock>("lblMessage").Text);
                // With only the user name filled in, the password is asked for and the dialog
                // stays open.
                session.Run("type txtUserName alice", "click btnOK", "wait 300");
                Assert.Equal("Please Password", session.Find<TextBlock>("lblMessage").Text);
                Assert.IsType<Login>(session.Host.Windows.Single());
            }
        }
    }
}
