/*
 * Shows up to six loaded pictures on the faces of a rotating, projected cube and writes the result
 * out as an animated GIF. btnAdd_Click decodes the chosen JPEG or PNG files into SrcImages,
 * flattening each onto white through AddWhiteBackground. InitSourceImage repeats them into six
 * face slots, and Start3DCube, or Start3DCube2 with the 2x2 tiled copies from MultiImageEffects,
 * puts them on image1 to image6. CompositionTarget_Rendering advances the face rotations every
 * frame and, in the zoom mode, also runs a frame-counted zoom sequence. Generating goes through
 * Loading and Connect to a login post; only a "success" reply calls saveGif, which encodes frames
 * and may open an upload window. The remote page read on load sets _IsFindTitle, which gates both
 * adding and saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Net;
using System.Collections.ObjectModel;

namespace GifImageCube
{
    public partial class MainPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for the BorderBrush wrapper below, registered under the name "BrushColor"
        /// with a white default; bindings must use that registered name.
        /// CompositionTarget_Rendering repaints the background whenever this value differs from
        /// _oldColor.
        /// </summary>
        private static DependencyProperty BrushColorProperty =
       DependencyProperty.Register(
       "BrushColor",
       typeof(Color),
       typeof(MainPage),
       new PropertyMetadata(Colors.White));


        /// <summary>
        /// Raised only through FirePropertyChanged. The plain setters below do not raise it, so the
        /// constructor raises it by hand after assigning the defaults.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        public Color BorderBrush
        {
            get 
            {
                return (Color)(this.GetValue(BrushColorProperty));
            }
            set 
            {
                this.SetValue(BrushColorProperty, value);
            }
        }

        private void FirePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                    new PropertyChangedEventArgs(property));
            }

        }

        /// <summary>
        /// Frames per second for the GIF. saveGif divides 1000 by it to get the frame delay, so it
        /// must be nonzero; the frame-rate combo box sets it to 2, 5 or 15.
        /// </summary>
        public int FrameRate
        {
            get { return _frame_rate; }
            set { _frame_rate = value; }
        }

        /// <summary>
        /// Together with OutputHeight, ImageSize uses this to decide whether the saved GIF is
        /// capped at the maximum size or uses these exact dimensions.
        /// </summary>
        public int OutputWidth
        {
            get { return _width; }
            set{_width = value;}
        }

        public int OutputHeight
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// saveGif passes 0 to SetRepeat when this is true and 1 when it is false.
        /// </summary>
        public bool Loop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        /// <summary>
        /// Hex colour text read by HexColor when saving: six RGB digits or eight ARGB digits, with
        /// an optional '#'.
        /// </summary>
        public string TransparentColor
        {
            get { return _transparent_color; }
            set { _transparent_color = value; }
        }

        public int EffectNumber
        {
            get { return _effect_number; }
            set { _effect_number = value; }
        }

        /// <summary>
        /// Number of frames added to the GIF; saveGif overwrites it with 158 in zoom mode or 30
        /// otherwise before it is read.
        /// </summary>
        public int Repeat
        {
            get { return _repeat; }
            set { _repeat = value; }
        }

        /// <summary>
        /// Loaded images in load order. btnDeleteItem_Click matches lbSrcImages.SelectedItem
        /// against these entries by reference.
        /// </summary>
        public ObservableCollection<SourceImage> SrcImages
        {
            get { return _srcimages; }
        }

        /// <summary>
        /// Output size chosen by ComputeImageSize when images change and by ImageSize just before
        /// saving; passed to the encoder's SetSize.
        /// </summary>
        public int _saveBitmapWidth;//自动计算出来的实际输出宽
        public int _saveBitmapHeight;//自动计算出来的实际输出高
        private string _strSaveNameSuffix = "";
        /// <summary>
        /// Degrees added to the X and Y rotations on every rendered frame; SetSenseofRotetion
        /// replaces both values whenever the mode changes.
        /// </summary>
        private double _rtAngleX = 0;//旋转值X方向的增量
        private double _rtAngleY = 1.5;//旋转值Y方向的增量
        /// <summary>
        /// Last background colour applied, so the 800x600 background bitmap is rebuilt only when
        /// BorderBrush actually changes.
        /// </summary>
        private Color _oldColor;//当前前景色，用作显示、切割时候比较
        /// <summary>
        /// Set when the page fetched on load contains the marker text; while it is false, adding
        /// images and saving both return immediately.
        /// </summary>
        private bool _IsFindTitle = false;
        private bool _isAlrolor0 = false;
        private bool _isAlrolor1 = false;
        private bool _isAlrolor2 = false;
        private bool _isAlrolor3 = false;
        /// <summary>
        /// Cap in pixels for either output dimension. ImageSize lowers it to 420 for the zoom mode
        /// and restores 640 before returning.
        /// </summary>
        private int _maxSaveWidth = 640;//输出GIF的最大宽度值
        /// <summary>
        /// Accumulates _rtAngleY each frame in zoom mode; the zoom starts once it reaches 270,
        /// which takes 180 frames at the 1.5 default.
        /// </summary>
        private double _rotateCircle = 0;
        /// <summary>
        /// The six face slots. They hold references to SrcImages entries, repeated as needed by
        /// InitSourceImage.
        /// </summary>
        private ObservableCollection<SourceImage> _SourceImages = new ObservableCollection<SourceImage>();
        /// <summary>
        /// Tiled copies used in mode 3. A non-empty list is how btnDeleteItem_Click knows that the
        /// multi-image faces must be rebuilt.
        /// </summary>
        public ObservableCollection<SourceImage> _ListMultiImages = new ObservableCollection<SourceImage>();
        private ObservableCollection<Projection> _listImageProject = new ObservableCollection<Projection>();
        public ObservableCollection<SourceImage> _srcimages = new ObservableCollection<SourceImage>();
        private int _frame_rate;
        private int _width;
        private int _height;
        private bool _loop;
        private string _transparent_color;
        private int _effect_number;
        private int _repeat;
        private bool isAnimation = true;
        /// <summary>
        /// Starting RotationX/RotationY of each face, keyed 0 to 5 in face order, captured before
        /// any rendering changes them. The zoom sequence starts the zoomed image from the angles of
        /// the face whose slot index it shows.
        /// </summary>
        private Dictionary<int, Point> _DicProjectValue = new Dictionary<int, Point>();
        private double Image5Projectionxx;
        private double Image5Projectionyy;
        /// <summary>
        /// Frame counter for the zoom sequence: values 0 to 69 grow the image, 70 to 100 hold it
        /// for 31 frames, and the next frame resets it.
        /// </summary>
        private int _times;
        /// <summary>
        /// Slot in _SourceImages (and key in _DicProjectValue) shown by the next zoom. It wraps to
        /// 0 after the last slot.
        /// </summary>
        private int animationBitmapIndex = 0;
        private double offsetheight;
        /// <summary>
        /// Width divided by height of the image being zoomed, used to keep its aspect while it
        /// grows.
        /// </summary>
        private double _rate = 0;
        /// <summary>
        /// Hides the message strip 10 seconds after showMessageBox starts it.
        /// </summary>
        private DispatcherTimer _TimerShowMessage = new DispatcherTimer();
        public MainPage()
        {
            // DataContext is set to the page itself so XAML bindings resolve against these
            // properties.
            InitializeComponent();
            Image5Projectionxx = Image5Projection.RotationX;
            Image5Projectionyy = Image5Projection.RotationY;            
            this.DataContext = this;
            FrameRate = 5;
            OutputWidth = 160;
            OutputHeight = 160;
            Loop = true;
            TransparentColor = "FFFFFF";
            EffectNumber = 1;
            Repeat = 30;

            _listImageProject.Add(Image1Projection);
            _listImageProject.Add(Image2Projection);
            _listImageProject.Add(Image3Projection);
            _listImageProject.Add(Image4Projection);
            _listImageProject.Add(Image5Projection);
            _listImageProject.Add(Image6Projection);

            // The order of these items fixes what each SelectedIndex means elsewhere: 0
            // horizontal, 1 vertical, 2 six sides, 3 multi-image, 4 zoom.
            cboSenseofRotetion.Items.Add((App.Current as App)._ResourcesStrins.strHorizontal);
            cboSenseofRotetion.Items.Add((App.Current as App)._ResourcesStrins.strVertical);
            cboSenseofRotetion.Items.Add((App.Current as App)._ResourcesStrins.strSeeSixSide);
            cboSenseofRotetion.Items.Add((App.Current as App)._ResourcesStrins.strMultiImageEffects);
            cboSenseofRotetion.Items.Add((App.Current as App)._ResourcesStrins.strZoomEffects);
            cboSenseofRotetion.SelectedIndex = 2;

            // Indices 0, 1 and 2 map to frame rates 2, 5 and 15 in
            // cboGifFrameRate_SelectionChanged.
            cboGifFrameRate.Items.Add((App.Current as App)._ResourcesStrins.strFrameRateSlow);
            cboGifFrameRate.Items.Add((App.Current as App)._ResourcesStrins.strFrameRateNormal);
            cboGifFrameRate.Items.Add((App.Current as App)._ResourcesStrins.strFrameRateFast);
            cboGifFrameRate.SelectedIndex = 1;
            // The setters do not notify, so each property is announced once here after its default
            // has been set.
            FirePropertyChanged("OutputWidth");
            FirePropertyChanged("OutputHeight");
            FirePropertyChanged("FrameRate");
            FirePropertyChanged("Loop");
            FirePropertyChanged("TransparentColor");
            FirePropertyChanged("EffectNumber");
            FirePropertyChanged("Repeat");

            // Taken before the first rendered frame so the zoom sequence can restore each face's
            // starting tilt.
            _DicProjectValue.Add(0, new Point(Image1Projection.RotationX, Image1Projection.RotationY));
            _DicProjectValue.Add(1, new Point(Image2Projection.RotationX, Image2Projection.RotationY));
            _DicProjectValue.Add(2, new Point(Image3Projection.RotationX, Image3Projection.RotationY));
            _DicProjectValue.Add(3, new Point(Image4Projection.RotationX, Image4Projection.RotationY));
            _DicProjectValue.Add(4, new Point(Image5Projection.RotationX, Image5Projection.RotationY));
            _DicProjectValue.Add(5, new Point(Image6Projection.RotationX, Image6Projection.RotationY));
            // Starts equal to the property default, so no background bitmap is built until the
            // colour changes.
            _oldColor = new Color();
            _oldColor = Colors.White;
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            // Ten-second delay before the message strip closes itself.
            _TimerShowMessage.Interval = new TimeSpan(0, 0, 0, 10);
            _TimerShowMessage.Tick += new EventHandler(_TimerShowMessage_Tick);
            
        }

        void _TimerShowMessage_Tick(object sender, EventArgs e)
        {
            // Same path as clicking the message strip: hide it, then show the login dialog if a
            // login is still needed.
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads a remote page whose text decides, in FindTitle, whether the app is enabled and
            // which browser panes or windows appear; the two browser controls load their own pages
            // independently.
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri("http://www.gallery-host.example/myoindex.php"));
            webBrowser1.Navigate(new Uri("http://www.gallery-host.example/myoindex.php?pcode=gifimagecube"));
            webBrowser2.Navigate(new Uri("http://www.gallery-host.example/myoindex2.php?pcode=gifimagecube"));
        }


        
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // A failed request is ignored, which leaves _IsFindTitle false, so adding and saving
            // stay disabled.
            if (e.Error == null)
            {
                StreamReader Reader = new StreamReader(e.Result);
                string strResult = Reader.ReadToEnd();
                Reader.Close();
                FindTitle(strResult);
            }
        }

        private void FindTitle(string strmsg)
        {
            // Each check is a plain substring test, so any of the numbered markers also satisfies
            // the bare one. The steps run in order: if markers 0 and 1 are both present, the
            // browsers end up visible, and markers 2 and 3 can each open their own window.
            _IsFindTitle = strmsg.IndexOf("ALROLOR") < 0 ? false : true;
            _isAlrolor0 = (strmsg.IndexOf("ALROLOR0") < 0 ? false : true);
            _isAlrolor1 = (strmsg.IndexOf("ALROLOR1") < 0 ? false : true);
            _isAlrolor2 = (strmsg.IndexOf("ALROLOR2") < 0 ? false : true);
            _isAlrolor3 = (strmsg.IndexOf("ALROLOR3") < 0 ? false : true);
            if(_isAlrolor0)
            {
                webBrowser1.Visibility = Visibility.Collapsed;
                webBrowser2.Visibility = Visibility.Collapsed;
            }
            if (_isAlrolor1)
            {
                webBrowser1.Visibility = Visibility.Visible;
                webBrowser2.Visibility = Visibility.Visible;
            }
            if (_isAlrolor2)
            {
                Advertisement newWin = new Advertisement(false,this);
                newWin.Show();
            }
            if (_isAlrolor3)
            {
                Advertisement newWin = new Advertisement(true,this);
                newWin.Show();
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Silently does nothing until the remote marker has been found.
            if (!_IsFindTitle)
            { 
                return;
            }
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "JPEG Files(*.jpg)|*.jpg|PNG files (*.png)|*.png";
            ofd.FilterIndex = 1;
            ofd.Multiselect = true;
            if (ofd.ShowDialog().Value)
            {
                foreach (FileInfo fi in ofd.Files)
                {
                    // Each file is opened twice. This stream is only decoded and is disposed here,
                    // while Src keeps a second stream that stays open until the item is deleted.
                    using (Stream stream = fi.OpenRead())
                    {
                        SourceImage simg = new SourceImage();
                        simg.Src = fi.OpenRead();
                        simg.Filename = fi.Name;
                        BitmapImage bmp = new BitmapImage();
                        bmp.SetSource(stream);
                        // Flattening onto white turns transparent PNG areas white before they
                        // reach the cube or the GIF.
                        simg.Wb = AddWhiteBackground(bmp);                        
                        SrcImages.Add(simg);
                    }
                }
                FirePropertyChanged("SrcImages");
                // Order matters: the size comes from the first image, then the six slots are
                // filled, then the faces are set. Mode 3 needs the tiled copies rebuilt first.
                ComputeImageSize();
                InitSourceImage();
                if (cboSenseofRotetion.SelectedIndex == 3)
                {
                    MultiImageEffects();
                    Start3DCube2();
                }
                else
                {
                    Start3DCube();
                }
            }
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Nothing moves until a first face has an image. In zoom mode, frames before
            // _rotateCircle reaches 270 fall through to the ordinary rotation at the bottom.
            if (image1.Source != null)
            {
                if (cboSenseofRotetion.SelectedIndex == 4)
                {
                        _rotateCircle += _rtAngleY;

                        if (_rotateCircle >= 270)
                        {
                            // First frame of a zoom: show the slot's image on its own, starting
                            // from that face's initial tilt, and hide the cube.
                            if (isAnimation)
                            {
                                imageZoom.Source = _SourceImages[animationBitmapIndex].Wb;
                                double widthOfImage = _SourceImages[animationBitmapIndex].Wb.PixelWidth;
                                double heightOfImage = _SourceImages[animationBitmapIndex].Wb.PixelHeight;
                                _rate = widthOfImage / heightOfImage;
                                
                                ImageZoomProjection.RotationX = _DicProjectValue[animationBitmapIndex].X;
                                ImageZoomProjection.RotationY = _DicProjectValue[animationBitmapIndex].Y;
                                imageZoom.Visibility = Visibility.Visible;
                                image1.Visibility = Visibility.Collapsed;
                                image2.Visibility = Visibility.Collapsed;
                                image3.Visibility = Visibility.Collapsed;
                                image4.Visibility = Visibility.Collapsed;
                                image5.Visibility = Visibility.Collapsed;
                                image6.Visibility = Visibility.Collapsed;
                                isAnimation = false;
                            }
                            // Each frame steps RotationX by one degree toward zero, then
                            // RotationY, and returns early so the cube does not rotate meanwhile.
                            // The int cast truncates, so a value between -1 and 1 counts as zero;
                            // a tilt of 45 takes 45 frames.
                            if ((int)ImageZoomProjection.RotationX > 0)
                            {
                                ImageZoomProjection.RotationX -= 1;
                                return;
                            }
                            else if ((int)ImageZoomProjection.RotationX < 0)
                            {
                                ImageZoomProjection.RotationX += 1;
                                return;
                            }
                            else if ((int)ImageZoomProjection.RotationY > 0)
                            {
                                ImageZoomProjection.RotationY -= 1;
                                return;
                            }
                            else if ((int)ImageZoomProjection.RotationY < 0)
                            {
                                ImageZoomProjection.RotationY += 1;
                                return;
                            }
                            else
                            {
                                if(_times<70)
                                {
                                    // For a wide image the width grows by 4 and the height by
                                    // 4/_rate, and the left and top move back by half of each so
                                    // the image stays centred. For example, a 400x200 image (rate
                                    // 2) gains 4 by 2 per frame and moves 2 left and 1 up; over 70
                                    // frames it gains 280 by 140.
                                    if( _rate >= 1)
                                    {
                                        imageZoom.Width += 4;
                                        imageZoom.Height += 4 / _rate;
                                        imageZoom.SetValue(Canvas.LeftProperty, Canvas.GetLeft(imageZoom) - 2);
                                        imageZoom.SetValue(Canvas.TopProperty, Canvas.GetTop(imageZoom) - (4 / _rate) / 2);
                                    }
                                    else
                                    {
                                        // A tall image grows by 4 in height instead; at rate 0.5
                                        // it gains 2 by 4 and moves 1 left and 2 up.
                                        imageZoom.Width += 4 * _rate ;
                                        imageZoom.Height += 4 ;

                                        imageZoom.SetValue(Canvas.LeftProperty, Canvas.GetLeft(imageZoom) - (4 * _rate)/2);
                                        imageZoom.SetValue(Canvas.TopProperty, Canvas.GetTop(imageZoom) - 2);                            
                                    }                                    
                                    _times = _times + 1;
                                    return;
                                }
                                else if (_times <= 100 && _times >= 70)
                                {
                                    _times = _times + 1;
                                    return;
                                }
                                else
                                {
                                    // End of the zoom: put the zoom image back to 150x150 at (170,
                                    // 50), show the cube again, restart the 270-degree count, and
                                    // move on to the next slot.
                                    _times = 0;
                                    imageZoom.Visibility = Visibility.Collapsed;
                                    imageZoom.Width = 150;
                                    imageZoom.Height = 150;
                                    imageZoom.SetValue(Canvas.LeftProperty, 170.0);
                                    imageZoom.SetValue(Canvas.TopProperty, 50.0);
                                    image1.Visibility = Visibility.Visible;
                                    image2.Visibility = Visibility.Visible;
                                    image3.Visibility = Visibility.Visible;
                                    image4.Visibility = Visibility.Visible;
                                    image5.Visibility = Visibility.Visible;
                                    image6.Visibility = Visibility.Visible;
                                    _rotateCircle = 0;
                                    isAnimation=true;
                                    if (animationBitmapIndex >= _SourceImages.Count - 1)
                                    {
                                        animationBitmapIndex = 0;
                                    }
                                    else
                                    {
                                        animationBitmapIndex += 1;
                                    }
                                }
                            }                            
                        
                    }
                }
                else
                {
                    // Any mode other than zoom keeps the zoom image hidden. The vertical mode (1)
                    // also hides the two side faces.
                    imageZoom.Visibility = Visibility.Collapsed;
                    image1.Visibility = Visibility.Visible;
                    image2.Visibility = Visibility.Visible;
                    image3.Visibility = Visibility.Visible;
                    image4.Visibility = Visibility.Visible;
                    if (cboSenseofRotetion.SelectedIndex == 1)
                    {
                        image5.Visibility = Visibility.Collapsed;
                        image6.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        image5.Visibility = Visibility.Visible;
                        image6.Visibility = Visibility.Visible;
                    }
                }
                // All six faces turn around Y by the same step. Faces 1 to 4 also turn around X,
                // while faces 5 and 6 take the X step on their own rotation angle in opposite
                // directions.
                Image1Projection.RotationY += _rtAngleY;
                Image2Projection.RotationY += _rtAngleY;
                Image3Projection.RotationY += _rtAngleY;
                Image4Projection.RotationY += _rtAngleY;
               Image5Projection.RotationY += _rtAngleY;
               Image6Projection.RotationY += _rtAngleY;

                Image1Projection.RotationX += _rtAngleX;
                Image2Projection.RotationX += _rtAngleX;
                Image3Projection.RotationX += _rtAngleX;
                Image4Projection.RotationX += _rtAngleX;

                Image5Rotation.Angle -= _rtAngleX;
                Image6Rotation.Angle += _rtAngleX;

                // Paints the chosen colour as an 800x600 bitmap behind the cube, then unchecks the
                // transparency box because a solid colour is now set.
                if (_oldColor != this.BorderBrush)
                {
                    Rectangle rect = new Rectangle();
                    rect.Fill = new SolidColorBrush(this.BorderBrush);
                    rect.Width = 800;
                    rect.Height = 600;
                    WriteableBitmap tempWb = new WriteableBitmap(rect, null);
                    tempWb.Invalidate();
                    imageShow.Source = tempWb;
                    _oldColor = this.BorderBrush;
                    chkIstransparent.IsChecked = false;
                }                
            }

           
        }

        private Color HexColor(string hex)
        {
            // With eight digits the first pair is alpha and the RGB pairs start two characters in;
            // otherwise alpha stays 255. "FFFFFF" gives opaque white. Fewer than six digits make
            // Substring throw, and non-hex text makes byte.Parse throw.
            hex = hex.Replace("#", "");
            byte a = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;

            int start = 0;

            //handle ARGB strings (8 characters long) 
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                start = 2;
            }

            //convert RGB characters to bytes 
            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.FromArgb(a, r, g, b);
        }
        
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Saving is not direct: Loading posts the stored credentials, and saveGif runs only
            // when the server answers "success".
            Loading();
        }

        private void lbSrcImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
         
        }

        /// <summary>
        /// Sizes the output from the first image only. With a width of 640 or more, the width
        /// becomes 640 and the height is scaled with integer division: 1280x960 gives 640x480.
        /// Otherwise, with a height of 640 or more, 500x1000 gives 320x640. Anything smaller gets
        /// 200x200. The clamp in the first branch caps the height at 640 without keeping the ratio.
        /// </summary>
        private void ComputeImageSize()
        {
            if (_srcimages.Count == 0)
            {
                return;
            }
            if (_srcimages[0].Wb.PixelWidth >= _maxSaveWidth)
            {
                _saveBitmapWidth = _maxSaveWidth;
                _saveBitmapHeight = (_maxSaveWidth * _srcimages[0].Wb.PixelHeight) / _srcimages[0].Wb.PixelWidth;
                if (_saveBitmapHeight > _maxSaveWidth)
                {
                    _saveBitmapHeight = _maxSaveWidth;
                }
            }
            else
                if (_srcimages[0].Wb.PixelHeight >= _maxSaveWidth)
                {
                    _saveBitmapHeight = _maxSaveWidth;
                    _saveBitmapWidth = (int)(_maxSaveWidth * ((double)_srcimages[0].Wb.PixelWidth / (double)_srcimages[0].Wb.PixelHeight));
                    if (_saveBitmapWidth > _maxSaveWidth)
                    {
                        _saveBitmapWidth = _maxSaveWidth;
                    }
                }
                else
                {
                    _saveBitmapWidth = 200;
                    _saveBitmapHeight = 200;
                }
            this.GifWidth.Text = _saveBitmapWidth.ToString();
            this.GifHeight.Text = _saveBitmapHeight.ToString();
        }

        /// <summary>
        /// Same scaling as ComputeImageSize, but the thresholds are tested on
        /// OutputWidth/OutputHeight while the ratio still comes from the first image. With defaults
        /// of 160x160 the output is 160x160; an OutputWidth of 800 with a 1280x960 image gives
        /// 640x480. It reads _srcimages[0], so it needs at least one image, which saveGif checks
        /// first.
        /// </summary>
        private void ImageSize()
        {
            if (cboSenseofRotetion.SelectedIndex == 4)
            {
                _maxSaveWidth = 420;
            }
            if (OutputWidth >= _maxSaveWidth)
            {
                _saveBitmapWidth = _maxSaveWidth;
                _saveBitmapHeight = (_maxSaveWidth * _srcimages[0].Wb.PixelHeight) / _srcimages[0].Wb.PixelWidth;
                if (_saveBitmapHeight > _maxSaveWidth)
                {
                    _saveBitmapHeight = _maxSaveWidth;
                }
            }
            else
                if (OutputHeight >= _maxSaveWidth)
                {
                    _saveBitmapHeight = _maxSaveWidth;
                    _saveBitmapWidth = (int)(_maxSaveWidth * ((double)_srcimages[0].Wb.PixelWidth / (double)_srcimages[0].Wb.PixelHeight));
                    if (_saveBitmapWidth > _maxSaveWidth)
                    {
                        _saveBitmapWidth = _maxSaveWidth;
                    }
                }
                else
                {
                    _saveBitmapWidth = OutputWidth;
                    _saveBitmapHeight = OutputHeight;
                }
            this.GifWidth.Text = _saveBitmapWidth.ToString();
            this.GifHeight.Text = _saveBitmapHeight.ToString();
            _maxSaveWidth = 640;
        }

        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Matches by reference, closes the kept source stream, then rebuilds the size and
            // faces. The loop breaks at once because the list has just changed.
            if (lbSrcImages.SelectedItem != null)
            {
                for (int i = 0; i < _srcimages.Count; i++)
                {
                    if (_srcimages[i] == (SourceImage)lbSrcImages.SelectedItem)
                    {
                        // Faces are rebuilt tiled when tiled copies currently exist, and as plain
                        // images otherwise.
                        _srcimages[i].Src.Close();
                        _srcimages.RemoveAt(i);
                        ComputeImageSize();
                        InitSourceImage();
                        if (_ListMultiImages.Count > 0)
                        {
                            MultiImageEffects();
                            Start3DCube2();
                        }
                        else
                        {
                            Start3DCube();
                        }
                        break;
                    }
                }
                if (_ListMultiImages.Count == 0)
                {
                    imageZoom.Visibility = Visibility.Collapsed;
                }
            }
        }

        private WriteableBitmap AddWhiteBackground(BitmapImage wbsource)
        {
            // Renders the image at its pixel size onto a white canvas of the same size, so the
            // result keeps the source dimensions with white wherever the source was transparent.
            Canvas can = new Canvas();
            can.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            can.Width = wbsource.PixelWidth;
            can.Height = wbsource.PixelHeight;
            WriteableBitmap wbbk = new WriteableBitmap(can, null);
            wbbk.Invalidate();
            Image iTmp = new Image();
            iTmp.Source = wbsource;
            iTmp.Width = wbsource.PixelWidth;
            iTmp.Height = wbsource.PixelHeight;
            WriteableBitmap wbNew = new WriteableBitmap(can, null);
            wbNew.Render(iTmp, null);            
            wbNew.Invalidate();
            return wbNew;
        }

        private void Start3DCube()
        {
            // Reads slots 0 to 5 directly, relying on InitSourceImage filling exactly six slots
            // whenever any image is loaded; with none, all faces are cleared.
            if (_SourceImages.Count == 0)
            {
                image1.Source = null;
                image2.Source = null;
                image3.Source = null;
                image4.Source = null;
                image5.Source = null;
                image6.Source = null;
                return;
            }
            image1.Source = _SourceImages[0].Wb;
            image2.Source = _SourceImages[1].Wb;
            image3.Source = _SourceImages[2].Wb;
            image4.Source = _SourceImages[3].Wb;
            image5.Source = _SourceImages[4].Wb;
            image6.Source = _SourceImages[5].Wb;
        }

        private void Start3DCube2()
        {
            // Same six-slot reliance, on _ListMultiImages, which MultiImageEffects builds
            // one-for-one from _SourceImages.
            if (_ListMultiImages.Count == 0)
            {
                image1.Source = null;
                image2.Source = null;
                image3.Source = null;
                image4.Source = null;
                image5.Source = null;
                image6.Source = null;
                return;
            }
            image1.Source = _ListMultiImages[0].Wb;
            image2.Source = _ListMultiImages[1].Wb;
            image3.Source = _ListMultiImages[2].Wb;
            image4.Source = _ListMultiImages[3].Wb;
            image5.Source = _ListMultiImages[4].Wb;
            image6.Source = _ListMultiImages[5].Wb;
        }

        private void InitSourceImage()
        {
            // Repeats the loaded images in order until six slots are filled. With 4 images,
            // Ceiling(6/4) = 2 passes try 8 adds, and the cap keeps images 0,1,2,3,0,1. With 7 or
            // more images, one pass keeps the first six. With none, the loop never runs.
            _SourceImages.Clear();
            for (int i = 0; SrcImages.Count > 0 && i < (int)Math.Ceiling(6.0 / SrcImages.Count); i++)
            {
                for (int j = 0; j < SrcImages.Count; j++)
                {
                    if (_SourceImages.Count < 6)
                    {
                        _SourceImages.Add(SrcImages[j]);
                    }
                }
            }
        }

        private void cboSenseofRotetion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every branch sets the starting angles and speeds and then rebuilds the faces. The
            // arguments are the RotationX of faces 1 to 4, the angles of faces 5 and 6, then the Y
            // and X speeds: mode 0 spins around Y, and mode 1 turns around X with the side faces
            // hidden. Modes other than 3 clear the tiled list, so deletion later rebuilds plain
            // faces.
            if (cboSenseofRotetion != null && cboSenseofRotetion.SelectedItem != null)
            {
                if (cboSenseofRotetion.SelectedIndex == 0)
                {
                    image5.Visibility = Visibility.Visible;
                    image6.Visibility = Visibility.Visible;
                    SetSenseofRotetion(-90, 90, 0, -180, 0, 0, 1.5, 0);
                    InitSourceImage();
                    Start3DCube();
                    ClearMultiImageList();
                }
                else if (cboSenseofRotetion.SelectedIndex == 1)
                {
                    SetSenseofRotetion(-90, 90, 0, -180, 0, 0, 0, 1.5);
                    InitSourceImage();
                    Start3DCube();
                    ClearMultiImageList();
                    image5.Visibility = Visibility.Collapsed;
                    image6.Visibility = Visibility.Collapsed;
                }
                else if (cboSenseofRotetion.SelectedIndex == 2)
                {
                    image5.Visibility = Visibility.Visible;
                    image6.Visibility = Visibility.Visible;
                    SetSenseofRotetion(-135, -45, 45, 135, 45, 45, 1.5, 0);
                    InitSourceImage();
                    Start3DCube();
                    ClearMultiImageList();
                }
                else if (cboSenseofRotetion.SelectedIndex == 3)
                {
                    image5.Visibility = Visibility.Visible;
                    image6.Visibility = Visibility.Visible;
                    SetSenseofRotetion(-135, -45, 45, 135, 45, 45, 1.5, 0);
                    MultiImageEffects();
                    Start3DCube2();
                }
                else if (cboSenseofRotetion.SelectedIndex == 4)
                {
                    image5.Visibility = Visibility.Visible;
                    image6.Visibility = Visibility.Visible;
                    SetSenseofRotetion(-135, -45, 45, 135, 45, 45, 1.5, 0);
                    InitSourceImage();
                    Start3DCube();
                    ClearMultiImageList();
                }
            }
        }

        private void ClearMultiImageList()
        {
            _ListMultiImages.Clear();
        }

        private void ChangeRotateSpeedAndSense()
        {
            for (int i = 0; i < _listImageProject.Count; i++)
            {
            }
        }

        /// <summary>
        /// 设置旋转方向、速度
        /// </summary>
        private void SetSenseofRotetion(int x1, int x2, int x3, int x4, int x5, int x6, double rotateY, double rotateX)
        {
            // Faces 5 and 6 start at Y = 90 and -90 and the others at 0. Resetting here makes a
            // mode change restart from the same pose however far rendering had advanced.
            Image1Projection.RotationY = 0;
            Image2Projection.RotationY = 0;
            Image3Projection.RotationY = 0;
            Image4Projection.RotationY = 0;
            Image5Projection.RotationY = 90;
            Image6Projection.RotationY = -90;

            Image1Projection.RotationX = x1;
            Image2Projection.RotationX = x2;
            Image3Projection.RotationX = x3;
            Image4Projection.RotationX = x4;
            Image5Rotation.Angle = x5;
            Image6Rotation.Angle = x6;
            _rtAngleY = rotateY;
            _rtAngleX = rotateX;
        }


        private void chkIstransparent_Click(object sender, RoutedEventArgs e)
        {
            // _oldColor is updated together with the property so the next rendered frame does not
            // repaint the background and uncheck the box again.
            if (chkIstransparent.IsChecked == true)
            {
                this.SetValue(BrushColorProperty, Colors.White);
                _oldColor = this.BorderBrush;
                imageShow.Source = null;
            }
        }

        private void cboGifFrameRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboGifFrameRate != null && cboGifFrameRate.SelectedItem != null)
            {
                if (cboGifFrameRate.SelectedIndex == 0)
                {
                    FrameRate = 2;
                }
                if (cboGifFrameRate.SelectedIndex == 1)
                {
                    FrameRate = 5;
                }
                if (cboGifFrameRate.SelectedIndex == 2)
                {
                    FrameRate = 15;
                }
            }
        }

        private void MultiImageEffects()
        {
            // Each copy shares the original's Src stream and filename and gets a new tiled bitmap.
            _ListMultiImages.Clear();
            for (int i = 0; i < _SourceImages.Count; i++)
            {
                SourceImage SI = new SourceImage();
                SI.Src = _SourceImages[i].Src;
                SI.Filename = _SourceImages[i].Filename;
                SI.Wb = FourBitmap(_SourceImages[i].Wb);
                _ListMultiImages.Add(SI);
            }
        }

        private WriteableBitmap FourBitmap(WriteableBitmap wtSource)
        {
            // Draws the source scaled to half size four times, at offsets (0,0), (0,h/2), (w/2,0)
            // and (w/2,h/2), into a bitmap of the original size. A 400x300 source gives four
            // 200x150 tiles. With an odd dimension, integer halving leaves a one-pixel strip
            // undrawn. Invalidate is what makes the rendered pixels appear.
            WriteableBitmap wb = new WriteableBitmap(wtSource.PixelWidth, wtSource.PixelHeight);
            Image image = new Image();
            image.Source = wtSource;
            image.Stretch = Stretch.Uniform;
            image.Width = wtSource.PixelWidth / 2;
            image.Height = wtSource.PixelHeight / 2;
            int _dWidth = wtSource.PixelWidth / 2;
            int _dHeight = wtSource.PixelHeight / 2;
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    TranslateTransform tt = new TranslateTransform();
                    tt.X = i * _dWidth;
                    tt.Y = j * _dHeight;
                    wb.Render(image, tt);
                }
            }
            wb.Invalidate();
            return wb;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the message strip acts like its timeout: hide it now and go on to the login
            // step.
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();
        }

        /// <summary>
        /// _bIsNeedLogin is set by failed logins and dialog results. _bIsConnectHttp stays true
        /// until the sign-up page has been opened once.
        /// </summary>
        bool _bIsNeedLogin = false;
        bool _bIsConnectHttp = true;
        private void ShowLoginUI()
        {
            // Only when a login is required: the first time, it also opens the sign-up page in a
            // new window, and after that only the login dialog is shown.
            if (_bIsNeedLogin)
            {
                if (_bIsConnectHttp)
                {
                    _bIsConnectHttp = false;
                    MyHyperlinkButton newRegister = new MyHyperlinkButton();
                    newRegister.NavigateUri = new Uri("http://www.gallery-host.example/social-galleries/index.php/signup");
                    newRegister.TargetName = "_blank";
                    newRegister.ClickMe();
                }

                Login loginDialog = new Login();

                loginDialog.MessageBoxChange += new EventHandler<EventArgs>(loginDialog_MessageBoxChange);
                loginDialog.Show();

                loginDialog.Closed += new EventHandler(loginDialog_Closed);
            }
        }

        void loginDialog_MessageBoxChange(object sender, EventArgs e)
        {
            // Takes the dialog's own need-login flag and shows the message text it supplies.
            _bIsNeedLogin = (sender as Login)._bIsNeedResetLogin;
            showMessageBox((sender as Login).strValue);
        }

        private void showMessageBox(string strValue)
        {
            // Restarting the timer gives every new message a full ten seconds.
            _TimerShowMessage.Start();
            StackMessageBox.Visibility = Visibility.Visible;
            MessageBoxEx.Text = strValue;
        }

        /// <summary>
        /// Credentials filled in by Loading from the stored file; they stay empty when the file
        /// holds none. They are also passed to the upload window.
        /// </summary>
        string strUserName = "";
        string strPassword = "";
        public void Connect(string strUserName, string strUserPassword)
        {
            // Both values are escaped for a form body, and null becomes empty. The reply is
            // handled asynchronously in webClient_UploadStringCompleted.
            string strPostData = string.Format("username={0}&password={1}", Uri.EscapeDataString(strUserName ?? ""), Uri.EscapeDataString(strUserPassword ?? ""));
            string strUrl = "http://www.gallery-host.example/social-galleries/index.php/login2/";

            WebClient webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            webClient.UploadStringAsync(new Uri(strUrl), strPostData);
        }

        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {

            // Only the exact reply "success" saves. Any other reply marks a login as needed:
            // before the sign-up page has been opened this shows the tip, whose timeout then leads
            // to ShowLoginUI; after that the dialog opens directly. A request error does nothing.
            if (e.Error == null)
            {
                string strResult = e.Result;
                if (strResult == "success")
                {
                    saveGif();
                }
                else
                {
                    _bIsNeedLogin = true;
                    if (_bIsConnectHttp)
                    {
                        string strLogin = (App.Current as App)._ResourcesStrins.strLoginTips;
                        showMessageBox(strLogin);
                    }
                    else
                    {
                        ShowLoginUI();
                    }
                    
                }
            }
        }

        void loginDialog_Closed(object sender, EventArgs args)
        {

            // Anything but an accepted dialog, including a cancelled or unset result, keeps a
            // login required.
            if ((sender as Login).DialogResult == true)
            {
                _bIsNeedLogin = false;
            }
            else
            {
                _bIsNeedLogin = true;
            }

        }

        private void Loading()
        {
            // Reads "Data.txt" from the app's isolated storage, creating it empty if it is
            // missing. Text of nine characters or fewer, or text with no ';', posts whatever
            // credentials are already cached. Otherwise nine characters are skipped before each
            // value and each value ends at a ';': "123456789alice;123456789pw;" gives user "alice"
            // and password "pw".
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("Data.txt", FileMode.OpenOrCreate, store);
            StreamReader reader = new StreamReader(fileStream);
            string data = reader.ReadToEnd();
            if (data.Length <= 9)
            {
                Connect(strUserName, strPassword);
                fileStream.Dispose();
                fileStream.Close();
                store.Dispose();
                return;
            }
            else
            {
                int NameIndex = data.IndexOf(';');
                if (NameIndex == -1)
                {
                    Connect(strUserName, strPassword);
                    fileStream.Dispose();
                    fileStream.Close();
                    store.Dispose();
                    return;
                }
                strUserName = data.Substring(9, NameIndex - 9);
                string data2 = data.Substring(NameIndex + 1);
                int PasswordIndex = data2.IndexOf(';');
                if (PasswordIndex == -1)
                {
                    Connect(strUserName, strPassword);
                    fileStream.Dispose();
                    fileStream.Close();
                    store.Dispose();
                    return;
                }
                else
                {
                    strPassword = data2.Substring(9, PasswordIndex - 9);
                }
                fileStream.Dispose();
                fileStream.Close();
                store.Dispose();
            }
            Connect(strUserName, strPassword);
        }

        bool isFirstTimeToSave = true;
        //输出gif文件
        private void saveGif()
        {
            // Same gate as adding: nothing happens before the remote marker is found or while no
            // image is loaded.
            if (!_IsFindTitle)
            {
                return;
            }
            if (_srcimages.Count == 0)
            {
                return;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = ".gif";
            sfd.Filter = "GIF files (*.gif)|*.gif";
            sfd.FilterIndex = 1;
            Stream stream = null;
            if (sfd.ShowDialog() == true)
            {
                // The size is fixed at save time, after the dialog has been confirmed. The encoder
                // also receives this page in its constructor.
                ImageSize();
                NGif.AnimatedGifEncoder en = new NGif.AnimatedGifEncoder(this);
                Stream isostream = sfd.OpenFile();
                en.Start(isostream);
                en.SetTransparent(HexColor(TransparentColor));
                // In the GIF looping convention a repeat count of 0 loops forever.
                en.SetRepeat(Loop ? 0 : 1);
                // The delay is in milliseconds with integer division: 2 fps gives 500, 5 gives
                // 200, and 15 gives 66.
                en.SetDelay(1000 / FrameRate);
                en.SetSize(_saveBitmapWidth, _saveBitmapHeight);
                en.SetEffect(1);
                if (cboSenseofRotetion.SelectedIndex == 4)
                {
                    Repeat = 158;
                }
                else
                {
                    Repeat = 30;
                }
                // Every call passes the first image's bitmap, while the number of calls depends on
                // the mode: 158 for zoom, 30 otherwise.
                for (int i = 0; i < Repeat; i++)
                {
                    en.AddFrame(_srcimages[0].Wb);
                }
                en.Finish();

                // After Finish, the written file is read back into a memory copy, so the upload
                // can use the bytes after the file stream is closed.
                long figsize = isostream.Length;
                byte[] imgbuffer = new byte[figsize];

                isostream.Seek(0, SeekOrigin.Begin);
                isostream.Read(imgbuffer, 0, (int)figsize);

                stream = new MemoryStream(imgbuffer, 0, (int)figsize);
                isostream.Close();
            }
            // An upload happens only when the box is checked and a file was actually written,
            // because stream stays null if the dialog was cancelled. The upload window receives
            // the current second and the cached credentials.
            if ((bool)chkIsUpLoad.IsChecked)
            {
                int deltaSecond = System.DateTime.Now.Second;
                if (stream != null && stream.Length > 0)
                {
                    UploadImageWindow newWin = new UploadImageWindow(deltaSecond, stream, strUserName, strPassword);
                    newWin.Show();                    
                }
            }
        }
    }
}
