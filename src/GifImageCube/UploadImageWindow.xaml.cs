using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Controls;

namespace GifImageCube
{
    /// <summary>
    /// Sends the GIF to the user's gallery and shows the address that the gallery answers.
    /// </summary>
    public partial class UploadImageWindow : ChildWindow
    {
        public UploadImageWindow(int deltaSecond, Stream stream, string strUserName, string strPassword)
        {
            InitializeComponent();
            this.Title = (App.Current as App)._ResourcesStrins.strUploadTitle;
            // Copies from the stream's current position to its end; the whole GIF is then sent as
            // one byte array.
            MemoryStream gif = new MemoryStream();
            stream.CopyTo(gif);
            // deltaSecond only names the file: 42 gives gifimagecube42.gif.
            string strQuery = string.Format("?filename=gifimagecube{0}.gif", deltaSecond);
            WebClient webClient = new WebClient();
            // Basic authentication: "user:password" in UTF-8, then Base64.
            webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserName + ":" + strPassword));
            webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(webClient_UploadDataCompleted);
            webClient.UploadDataAsync(new Uri("http://www.gallery-host.example/social-galleries/index.php/upload/" + strQuery), gif.ToArray());
        }

        void webClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            // On failure nothing is shown.
            if (e.Error == null)
            {
                lblGalleryURL.Text = (App.Current as App)._ResourcesStrins.strYourUserGalleryURL;
                txtGalleryURL.Text = Encoding.UTF8.GetString(e.Result);
            }
        }
    }
}
