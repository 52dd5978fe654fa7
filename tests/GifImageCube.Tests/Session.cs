using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AspNetCore.Builder;
using SilverlightHost;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GifImageCube.Tests
{
    /// <summary>
    /// The gallery server stand-in (account alice:secret, the marker given) reached as the program's
    /// proxy, and the program started on the host with the saved account given (none: no Data.txt).
    /// </summary>
    public sealed class Session : IDisposable
    {
        public static readonly SKColor Red = new SKColor(255, 0, 0);
        private readonly WebApplication _server;
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter _output = new StringWriter();

        public Session(string marker = "ALROLOR1", string savedAccount = null)
        {
            _server = GalleryServer.Server.Create(new[] { "--marker", marker, "--account", "alice:secret", "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            _server.Use((context, next) =>
            {
                Requests.Enqueue(context.Request.Path + context.Request.QueryString);
                return next();
            });
            Task.Run(() => _server.StartAsync()).Wait();
            WebRequest.DefaultWebProxy = new WebProxy(_server.Urls.First());
            // Warms the web path up, so that the program's first request answers within its wait.
            new WebClient().DownloadString("http://www.gallery-host.example/myoindex2.php");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.DeleteFile("Data.txt");
                if (savedAccount != null)
                {
                    using (StreamWriter writer = new StreamWriter(store.CreateFile("Data.txt")))
                    {
                        writer.Write(savedAccount);
                    }
                }
            }
            Host = new Host("GifImageCube", _output);
            Run("wait 500");
            if (marker.StartsWith("ALROLOR"))
            {
                // The program reads the marker in the background; Add works only once it has.
                WaitFor(() => (bool)typeof(MainPage).GetField("_IsFindTitle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Page));
            }
        }

        public Host Host { get; private set; }

        /// <summary>The path and query of each request that the gallery server was sent.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public MainPage Page
        {
            get { return (MainPage)Host.App.RootVisual; }
        }

        public string GifPath
        {
            get { return Path.Combine(_folder, "cube.gif"); }
        }

        /// <summary>Runs the lines and gives what they printed.</summary>
        public string Run(params string[] lines)
        {
            _output.GetStringBuilder().Clear();
            foreach (string line in lines)
            {
                Host.Run(line);
            }
            return _output.ToString();
        }

        public T Find<T>(string name)
        {
            return (T)Host.Find(name);
        }

        /// <summary>Runs the frame loop until the condition holds, for ten seconds at most.</summary>
        public void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Host.Wait(50);
            }
            Assert.True(condition());
        }

        /// <summary>Adds two pictures: a PNG of random web-safe colours and a red JPEG.</summary>
        public void AddPictures()
        {
            Random random = new Random(1);
            string noise = WritePicture("noise.png", 200, 150, (x, y) => new SKColor((byte)(random.Next(6) * 51), (byte)(random.Next(6) * 51), (byte)(random.Next(6) * 51)));
            string red = WritePicture("red.jpg", 120, 120, (x, y) => Red);
            Run("open " + noise + " " + red, "click btnAdd");
        }

        /// <summary>Generate with the save dialog answered; gives the GIF's decoder once the file is written.</summary>
        public SKCodec Generate()
        {
            Run("save " + GifPath, "click btnGenerate");
            WaitFor(() => File.Exists(GifPath));
            return SKCodec.Create(GifPath);
        }

        public static SKBitmap Frame(SKCodec codec, int index)
        {
            SKBitmap frame = new SKBitmap(codec.Info.Width, codec.Info.Height);
            Assert.Equal(SKCodecResult.Success, codec.GetPixels(frame.Info, frame.GetPixels(), new SKCodecOptions(index)));
            return frame;
        }

        private string WritePicture(string name, int width, int height, Func<int, int, SKColor> color)
        {
            string path = Path.Combine(_folder, name);
            using (SKBitmap bitmap = new SKBitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        bitmap.SetPixel(x, y, color(x, y));
                    }
                }
                using (SKData data = bitmap.Encode(name.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }

        public void Dispose()
        {
            Task.Run(() => _server.StopAsync()).Wait();
            Directory.Delete(_folder, true);
        }
    }
}
