using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GifImageCube.Resources;
using Xunit;

namespace GifImageCube.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartShowsTheMainPageWithItsChoices()
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (Session session = new Session())
            {
                // Building the session, including the main page, must take under three seconds.
                Assert.True(watch.ElapsedMilliseconds < 3000);
                Strings strings = ((App)session.Host.App)._ResourcesStrins;
                // The item order matters, because other tests select effects and frame rates by
                // index.
                Assert.Equal(new object[] { strings.strHorizontal, strings.strVertical, strings.strSeeSixSide, strings.strMultiImageEffects, strings.strZoomEffects }, session.Find<ComboBox>("cboSenseofRotetion").Items);
                Assert.Equal(new object[] { "Slow", "Normal", "Fast" }, session.Find<ComboBox>("cboGifFrameRate").Items);
            }
        }

        [Fact]
        public void DeletingTheLastPictureEmptiesTheCube()
        {
            using (Session session = new Session())
            {
                session.AddPictures();
                // After one picture is deleted, the cube still shows the remaining picture.
                session.Run("select lbSrcImages 0", "click btnDeleteItem", "select lbSrcImages 0");
                Assert.NotNull(session.Find<Image>("image1").Source);
                Stopwatch watch = Stopwatch.StartNew();
                session.Run("click btnDeleteItem");
                // Deleting the last picture must clear the cube within a second.
                Assert.True(watch.ElapsedMilliseconds < 1000);
                Assert.Null(session.Find<Image>("image1").Source);
            }
        }

        [Fact]
        public void WithoutTheMarkerAddDoesNothing()
        {
            // With an empty first argument, adding pictures leaves SrcImages empty.
            using (Session session = new Session(""))
            {
                session.AddPictures();
                Assert.Empty(session.Page.SrcImages);
            }
        }

        [Fact]
        public void Alrolor0HidesTheBanners()
        {
            // With ALROLOR0, both banners collapse and no advertisement window opens.
            using (Session session = new Session("ALROLOR0"))
            {
                session.WaitFor(() => ((UIElement)session.Page.FindName("webBrowser1")).Visibility == Visibility.Collapsed);
                Assert.Equal(Visibility.Collapsed, ((UIElement)session.Page.FindName("webBrowser2")).Visibility);
                Assert.Empty(session.Host.Windows);
            }
        }

        [Fact]
        public void Alrolor2AdvertisementClosesASecondAfterTheAdIsClicked()
        {
            using (Session session = new Session("ALROLOR2"))
            {
                ((UIElement)session.Page.FindName("webBrowser1")).Visibility = Visibility.Collapsed;
                Assert.IsType<Advertisement>(session.Host.Windows.Single());
                // Focus alone, without the mouse entering the ad, does not close the window.
                session.Run("raise webBrowser1 GotFocus", "wait 1200");
                Assert.Single(session.Host.Windows);

                // Mouse entry followed by focus counts as a click on the ad. The window must still
                // be open 500 ms later and close afterwards.
                session.Run("raise rectangle1 MouseEnter", "raise webBrowser1 GotFocus", "wait 500");
                Assert.Single(session.Host.Windows);
                session.WaitFor(() => !session.Host.Windows.Any());
                Assert.Equal(Visibility.Visible, ((UIElement)session.Page.FindName("webBrowser1")).Visibility);
            }
        }

        [Fact]
        public void Alrolor3AdvertisementNeverCloses()
        {
            using (Session session = new Session("ALROLOR3"))
            {
                // With ALROLOR3, the same click leaves the advertisement open.
                session.Run("raise rectangle1 MouseEnter", "raise webBrowser1 GotFocus", "wait 1500");
                Assert.IsType<Advertisement>(session.Host.Windows.Single());
            }
        }
    }
}
