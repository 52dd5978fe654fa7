using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using Xunit;

namespace GifImageCube.Tests
{
    public class GifTests
    {
        /// <summary>
        /// Sessions given this saved account start signed in, so Generate skips the login dialog.
        /// It has the same form that a successful sign-in writes to Data.txt in LoginTests.
        /// </summary>
        private const string Account = "UserName=alice;Password=secret;";

        /// <summary>
        /// Each row holds the sense-of-rotation index, the frame-rate index, the expected frame
        /// count and the duration of every frame in milliseconds. For example, row 4 expects 158
        /// frames of 60 ms each.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 30, 200)]
        [InlineData(1, 1, 30, 200)]
        [InlineData(2, 0, 30, 500)]
        [InlineData(3, 1, 30, 200)]
        [InlineData(4, 2, 158, 60)]
        public void GenerateWritesTheAnimatedGifOfEachSenseOfRotation(int sense, int frameRate, int frames, int delay)
        {
            using (Session session = new Session(savedAccount: Account))
            {
                session.AddPictures();
                session.Run("select cboSenseofRotetion " + sense, "select cboGifFrameRate " + frameRate);
                using (SKCodec gif = session.Generate())
                {
                    Assert.Equal(new SKSizeI(160, 160), gif.Info.Size);
                    Assert.Equal(frames, gif.FrameCount);
                    // A repetition count of -1 means the GIF loops forever.
                    Assert.Equal(-1, gif.RepetitionCount);
                    Assert.All(gif.FrameInfo, frame => Assert.Equal(delay, frame.Duration));
                    SKBitmap[] decoded = Enumerable.Range(0, frames).Select(i => Session.Frame(gif, i)).ToArray();
                    // The white background is the transparent colour; the pictures stand on it.
                    Assert.Equal(0, decoded[0].GetPixel(0, 0).Alpha);
                    // The point (80, 80) is the centre of the 160×160 frame, so some frame must
                    // show the red picture there.
                    Assert.Contains(decoded, frame => frame.GetPixel(80, 80) == Session.Red);
                    // Index 4 is the zoom effect, whose 158 frames do not make a single turn
                    // ending at frame 29.
                    if (sense < 4)
                    {
                        // A whole turn ends on the front picture (the noise), not on a face that the turn never shows.
                        Assert.NotEqual(Session.Red, decoded[29].GetPixel(80, 80));
                    }
                }
            }
        }

        [Fact]
        public void MultiImageEffectsChosenBeforeAddingStillShowAndSaveTheFourUpPictures()
        {
            using (Session session = new Session(savedAccount: Account))
            {
                // The effect is chosen before any picture exists, and the four-up preview must
                // still be built once pictures are added.
                session.Run("select cboSenseofRotetion 3");
                session.AddPictures();
                int[] preview = ((WriteableBitmap)session.Find<Image>("image1").Source).Pixels;
                // Switching to another effect and back must rebuild exactly the same preview
                // pixels.
                session.Run("select cboSenseofRotetion 0", "select cboSenseofRotetion 3");
                Assert.Equal(((WriteableBitmap)session.Find<Image>("image1").Source).Pixels, preview);
                using (SKCodec gif = session.Generate())
                {
                    Assert.Equal(new SKSizeI(160, 160), gif.Info.Size);
                    Assert.Equal(30, gif.FrameCount);
                }
            }
        }

        [Fact]
        public void PickedColourPaintsThePreviewAndTheGif()
        {
            using (Session session = new Session(savedAccount: Account))
            {
                session.AddPictures();
                session.Run("click chkIstransparent", "click brdPickedColor");
                Assert.True(session.Find<System.Windows.Controls.Primitives.Popup>("ppColors").IsOpen);

                session.Run("click cnvColors/40", "wait 100");
                Color picked = Color.FromArgb(255, 51, 0, 204);
                Assert.False(session.Find<System.Windows.Controls.Primitives.Popup>("ppColors").IsOpen);
                Assert.Equal(picked, session.Page.BorderBrush);
                Assert.Equal(picked, ((SolidColorBrush)session.Find<Border>("brdPickedColor").Background).Color);
                // The pixel is packed as ARGB, so 0xFF3300CC is the picked colour: alpha 255, red
                // 51, green 0, blue 204.
                Assert.Equal(unchecked((int)0xFF3300CC), ((System.Windows.Media.Imaging.WriteableBitmap)session.Find<Image>("imageShow").Source).Pixels[0]);
                // Picking a colour turns transparency off.
                Assert.False(session.Find<CheckBox>("chkIstransparent").IsChecked);
                using (SKCodec gif = session.Generate())
                {
                    Assert.Equal(new SKColor(51, 0, 204), Session.Frame(gif, 0).GetPixel(0, 0));
                }

                // Turning transparency back on resets the border to white.
                session.Run("click chkIstransparent");
                Assert.Equal(Colors.White, session.Page.BorderBrush);
            }
        }

        [Fact]
        public void UploadLeavesTheGifInTheUsersGallery()
        {
            using (Session session = new Session(savedAccount: Account))
            {
                session.AddPictures();
                session.Run("click chkIsUpLoad");
                session.Generate().Dispose();
                // The upload finishes asynchronously. Wait until the upload window exists and its
                // gallery address has been filled in.
                session.WaitFor(() => session.Host.Windows.OfType<UploadImageWindow>().Any() && session.Find<TextBox>("txtGalleryURL").Text.Length > 0);
                string address = session.Find<TextBox>("txtGalleryURL").Text;
                Assert.StartsWith("http://www.gallery-host.example/social-galleries/gallery/alice/", address);
                Assert.Equal(File.ReadAllBytes(session.GifPath), new WebClient().DownloadData(address));
                // The password must not appear in any requested address.
                Assert.DoesNotContain(session.Requests, address => address.Contains("secret"));
            }
        }
    }
}
