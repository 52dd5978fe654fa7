/*
 * Produces the animation frames of a spinning cube for a GIF effect. Each ProcessFrame call
 * advances the plane projections of six picture faces on an off-screen Canvas, then renders that
 * Canvas into a new WriteableBitmap. The constructor must run InitSourceImage, InitImageCube and
 * SetSenseOfRotation in that order. The faces read six source entries, and the table of starting
 * angles must be captured before the selected mode tilts the faces. The rotation mode comes from
 * the main page's combo box index. Index 4 adds a cycle: once twelve-degree steps add up to 120,
 * the cube is hidden, a copy of one face is turned flat and enlarged, and then the cube is
 * restored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GifImageCube;


namespace gifenc
{
    /// <summary>
    /// Renders one frame of a cube with up to six pictures on its faces. InitSourceImage repeats the
    /// pictures into six entries of _SourceImages, because InitImageCube reads indexes 0 to 5.
    /// </summary>
    public class ImageCube : BaseEffect
    {
        /// <summary>
        /// Selects which faces Rotate3DCube re-ranks and removes. SetSenseOfRotation maps combo
        /// index 0 to Horizontal, 1 to Vertical, and 2 to 4 to SeeAllSide.
        /// </summary>
        private enum Sense
        {
            Horizontal = 0,
            Vertical = 1,
            SeeAllSide = 2
        }

        /// <summary>
        /// Holds all seven visuals in this child order: top, bottom, front, back, left wrapper,
        /// right wrapper, zoom. The RemoveAt indexes in Rotate3DCube rely on this order.
        /// </summary>
        private Canvas _LayoutRoot = new Canvas();
        private Image _imageLeft;
        private Image _imageRight;
        private Image _imageFront;
        private Image _imageBack;
        private Image _imageTop;
        private Image _imageBottom;
        /// <summary>
        /// Extra face used only in mode 4. It takes the picture and starting angles of one face, is
        /// turned flat and is enlarged while the six faces are collapsed.
        /// </summary>
        private Image _imageZoom;

        private PlaneProjection _imageTopProjection;
        private PlaneProjection _imageBottomProjection;
        private PlaneProjection _imageFrontProjection;
        private PlaneProjection _imageBackProjection;
        private PlaneProjection _imageZoomProjection;

        /// <summary>
        /// The left and right faces are projected through Canvas wrappers, so each Image stays free
        /// to carry its own RotateTransform.
        /// </summary>
        private PlaneProjection _gridLeftProjection;
        private PlaneProjection _gridRightProjection;

        /// <summary>
        /// In-plane spins of the side pictures. A RenderTransform is applied before the wrapper's
        /// projection, so it turns the picture within its face. In vertical mode they turn in
        /// opposite directions each frame.
        /// </summary>
        private RotateTransform _rotateImageLeft;
        private RotateTransform _rotateImageRight;

        private Canvas _gridRight;
        private Canvas _gridLeft;

        /// <summary>
        /// Degrees added per frame to the faces' RotationX and RotationY. SetSenseOfRotation sets
        /// one of them to 12 and the other to 0.
        /// </summary>
        private double _rtAngleX;
        private double _rtAngleY = 12;
        /// <summary>
        /// These defaults are replaced in the constructor by 60% of the shorter output side, with
        /// half of that, negated, as the rotation depth.
        /// </summary>
        private double _imageWidth = 150;
        private double _imageHeight = 150;
        private double _centerOfRotationZ = -75;
        /// <summary>
        /// Zoom-phase frame counter. Counts 0 to 4 grow the zoom image, 5 to 8 hold it, and the
        /// following frame resets the cube.
        /// </summary>
        private int _times;
        /// <summary>
        /// Which of the six pictures mode 4 zooms next. It is also the key into _DicProjectValue.
        /// </summary>
        private int animationBitmapIndex;
        /// <summary>
        /// True while the zoom image has not yet been loaded for the current cycle. It is cleared
        /// once the image is loaded and set again on reset.
        /// </summary>
        private bool isAnimation = true;
        /// <summary>
        /// Degrees of Y rotation accumulated in mode 4 since the last zoom ended.
        /// </summary>
        private double _rotateCircle;
        /// <summary>
        /// Pixel width divided by pixel height of the zoomed picture, used to keep its aspect while
        /// it grows.
        /// </summary>
        private double _rate;
        private MainPage _mainpage;
        /// <summary>
        /// Starting (RotationX, RotationY) of each face, stored as a Point and keyed by the face's
        /// _SourceImages index.
        /// </summary>
        private Dictionary<int, Point> _DicProjectValue = new Dictionary<int, Point>();
        private ObservableCollection<SourceImage> _SourceImages = new ObservableCollection<SourceImage>();
        /// <summary>
        /// Degrees per frame by which the zoom image turns back to flat.
        /// </summary>
        private double _theRateofAdd = 10;
        private Sense _SelectSenseRotate;
        private double offsetheight=0;

        /// <summary>
        /// Sizes the canvas to the output and each face to 60% of the shorter side. Example: a 400
        /// by 300 output gives 180-pixel faces and a rotation depth of -90. That puts every face's
        /// turning point half a face behind its plane, at the cube's centre.
        /// </summary>
        public ImageCube(UserControl uc)
        {
            // The control passed in must be a MainPage, or this cast throws.
            this._mainpage = (MainPage)uc;

            _LayoutRoot.Background = new SolidColorBrush(_mainpage.BorderBrush);
            _LayoutRoot.Width = _mainpage.OutputWidth;
            _LayoutRoot.Height = _mainpage.OutputHeight;

            _imageWidth = _mainpage.OutputWidth >= _mainpage.OutputHeight ? _mainpage.OutputHeight * 0.6 : _mainpage.OutputWidth * 0.6;
            _imageHeight = _imageWidth;

            _centerOfRotationZ = -_imageWidth / 2;
            // Faces index six source entries, so the sources are filled first. The face angles are
            // recorded before SetSenseOfRotation changes them.
            InitSourceImage();
            InitImageCube();
            SetSenseOfRotation();
        }

        /// <summary>
        /// The incoming bitmap is not read. Each frame is a fresh rendering of the canvas after one
        /// rotation step.
        /// </summary>
        public override WriteableBitmap ProcessFrame(WriteableBitmap bmp)
        {
            bmp = Rotate3DCube(_SelectSenseRotate);
            return bmp;
        }

        /// <summary>
        /// Builds six equal faces, all centred on the same spot. Each gets a PlaneProjection turned
        /// so that together they form a cube: top -90 and bottom 90 about X, front 0 and back -180
        /// about X, left 90 and right -90 about Y. Front keeps z-index 0 as a fixed reference that
        /// other faces are lifted above or dropped below.
        /// </summary>
        private void InitImageCube()
        {
            // Turning to fly – top
            this._imageTop = new Image();
            this._imageTop.Source = _SourceImages[0].Wb;
            this._imageTop.Width = _imageWidth;
            this._imageTop.Height = _imageHeight;
            this._imageTop.Stretch = Stretch.Fill;

            this._imageTopProjection = new PlaneProjection();
            this._imageTopProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._imageTopProjection.RotationX = -90;

            this._imageTop.Projection = this._imageTopProjection;

            this._LayoutRoot.Children.Add(this._imageTop);
            this._imageTop.Visibility = Visibility.Visible;
            // Centre the face on the canvas. For a 400 by 300 canvas and a 180-pixel face this
            // gives left 110 and top 60.
            this._imageTop.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._imageTop.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // Turning to fly – bottom
            this._imageBottom = new Image();
            this._imageBottom.Source = _SourceImages[1].Wb;
            this._imageBottom.Width = this._imageWidth;
            this._imageBottom.Height = this._imageHeight;
            this._imageBottom.Stretch = Stretch.Fill;

            this._imageBottomProjection = new PlaneProjection();
            this._imageBottomProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._imageBottomProjection.RotationX = 90;

            this._imageBottom.Projection = this._imageBottomProjection;

            this._LayoutRoot.Children.Add(this._imageBottom);
            this._imageBottom.Visibility = Visibility.Visible;
            this._imageBottom.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._imageBottom.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // Turning to fly – front
            this._imageFront = new Image();
            this._imageFront.Source = _SourceImages[2].Wb;
            this._imageFront.Width = this._imageWidth;
            this._imageFront.Height = this._imageHeight;
            this._imageFront.Stretch = Stretch.Fill;

            this._imageFrontProjection = new PlaneProjection();
            this._imageFrontProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._imageFrontProjection.RotationX = 0;

            this._imageFront.Projection = this._imageFrontProjection;

            this._LayoutRoot.Children.Add(this._imageFront);
            this._imageFront.Visibility = Visibility.Visible;
            this._imageFront.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._imageFront.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);
            this._imageFront.SetValue(Canvas.ZIndexProperty, 0);

            // Turning to fly – back
            this._imageBack = new Image();
            this._imageBack.Source = _SourceImages[3].Wb;
            this._imageBack.Width = this._imageWidth;
            this._imageBack.Height = this._imageHeight;
            this._imageBack.Stretch = Stretch.Fill;

            this._imageBackProjection = new PlaneProjection();
            this._imageBackProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._imageBackProjection.RotationX = -180;

            this._imageBack.Projection = this._imageBackProjection;

            this._LayoutRoot.Children.Add(this._imageBack);
            this._imageBack.Visibility = Visibility.Visible;
            this._imageBack.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._imageBack.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // Grid – left
            this._gridLeft = new Canvas();
            this._gridLeft.Width = this._imageWidth;
            this._gridLeft.Height = this._imageHeight;

            this._gridLeftProjection = new PlaneProjection();
            this._gridLeftProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._gridLeftProjection.RotationY = 90;

            this._gridLeft.Projection = this._gridLeftProjection;

            this._imageLeft = new Image();
            this._imageLeft.Source = _SourceImages[4].Wb;
            this._imageLeft.Width = this._imageWidth;
            this._imageLeft.Height = this._imageHeight;
            this._imageLeft.Stretch = Stretch.Fill;

            // Spin about the picture's centre so the in-plane turn keeps it inside its face.
            this._imageLeft.RenderTransformOrigin = new Point(.5, .5);
            this._rotateImageLeft = new RotateTransform();
            this._rotateImageLeft.Angle = 0;
            this._imageLeft.RenderTransform = this._rotateImageLeft;

            this._gridLeft.Children.Add(_imageLeft);
            this._imageLeft.Visibility = Visibility.Visible;
            // Zero offsets inside the wrapper, because the wrapper itself carries the centring.
            this._imageLeft.SetValue(Canvas.LeftProperty, (double)0);
            this._imageLeft.SetValue(Canvas.TopProperty, (double)0);

            this._LayoutRoot.Children.Add(this._gridLeft);
            this._gridLeft.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._gridLeft.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // Grid – right
            this._gridRight = new Canvas();
            this._gridRight.Width = this._imageWidth;
            this._gridRight.Height = this._imageHeight;

            this._gridRightProjection = new PlaneProjection();
            this._gridRightProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._gridRightProjection.RotationY = -90;

            this._gridRight.Projection = this._gridRightProjection;

            this._imageRight = new Image();
            this._imageRight.Source = _SourceImages[5].Wb;
            this._imageRight.Width = this._imageWidth;
            this._imageRight.Height = this._imageHeight;
            this._imageRight.Stretch = Stretch.Fill;

            this._imageRight.RenderTransformOrigin = new Point(.5, .5);
            this._rotateImageRight = new RotateTransform();
            this._rotateImageRight.Angle = 0;
            this._imageRight.RenderTransform = this._rotateImageRight;

            this._gridRight.Children.Add(_imageRight);
            this._imageRight.Visibility = Visibility.Visible;
            this._imageRight.SetValue(Canvas.LeftProperty, (double)0);
            this._imageRight.SetValue(Canvas.TopProperty, (double)0);

            this._LayoutRoot.Children.Add(this._gridRight);
            this._gridRight.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._gridRight.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // Turning to fly – zoom
            this._imageZoom = new Image();
            this._imageZoom.Width = this._imageWidth;
            this._imageZoom.Height = this._imageHeight;
            this._imageZoom.Stretch = Stretch.Fill;

            this._imageZoomProjection = new PlaneProjection();
            this._imageZoomProjection.CenterOfRotationZ = this._centerOfRotationZ;
            this._imageZoomProjection.RotationX = -180;

            this._imageZoom.Projection = this._imageZoomProjection;

            this._LayoutRoot.Children.Add(this._imageZoom);
            this._imageZoom.Visibility = Visibility.Collapsed;
            this._imageZoom.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
            this._imageZoom.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);

            // These values are read here, while the faces still hold the angles set above. In
            // modes 2 to 4, SetSenseOfRotation later changes RotationX, but the zoom image still
            // starts from these untilted values.
            _DicProjectValue.Add(0, new Point(_imageTopProjection.RotationX, _imageTopProjection.RotationY));
            _DicProjectValue.Add(1, new Point(_imageBottomProjection.RotationX, _imageBottomProjection.RotationY));
            _DicProjectValue.Add(2, new Point(_imageFrontProjection.RotationX, _imageFrontProjection.RotationY));
            _DicProjectValue.Add(3, new Point(_imageBackProjection.RotationX, _imageBackProjection.RotationY));
            _DicProjectValue.Add(4, new Point(_gridLeftProjection.RotationX, _gridLeftProjection.RotationY));
            _DicProjectValue.Add(5, new Point(_gridRightProjection.RotationX, _gridRightProjection.RotationY));
        }

        private void InitSourceImage()
        {
            // Mode 3 always uses the multi-image list. Mode 4 uses it only when the list is not
            // empty and otherwise falls back to SrcImages. Both paths repeat the list up to six.
            if (_mainpage.cboSenseofRotetion.SelectedIndex == 3 || ( _mainpage.cboSenseofRotetion.SelectedIndex == 4 && _mainpage._ListMultiImages .Count > 0))
            {
                // Taking i modulo the list count cycles through the list. For example, four
                // pictures give indexes 0, 1, 2, 3, 0, 1.
                for (int i = 0; _mainpage._ListMultiImages.Count > 0 && i < 6; i++)
                {
                    _SourceImages.Add(_mainpage._ListMultiImages[i % _mainpage._ListMultiImages.Count]);
                }
                return;
            }
            // Repeats SrcImages until there are six entries. With 4 pictures, Math.Ceiling(6.0 /
            // 4) gives 2 passes: they add indexes 0, 1, 2, 3 and then 0, 1, and the Count check
            // skips the rest.
            for (int i = 0; i < (int)Math.Ceiling(6.0 / _mainpage.SrcImages.Count); i++)
            {
                for (int j = 0; j < _mainpage.SrcImages.Count; j++)
                {
                    if (_SourceImages.Count < 6)
                    {
                        _SourceImages.Add(_mainpage.SrcImages[j]);
                    }
                }
            }

        }

        /// <summary>
        /// Advances the cube one step and renders the canvas. In mode 4 it first checks whether the
        /// zoom phase is due. Every zoom-phase frame returns early, so the cube's angles stay still
        /// until the phase ends. Otherwise it adds the per-frame angles to every projection and
        /// re-ranks z-indexes. The Canvas draws children by z-index, not by projected depth, so
        /// faces turned toward the viewer must be lifted over the front face.
        /// </summary>
        private WriteableBitmap Rotate3DCube(Sense sense)
        {
            WriteableBitmap bmp = null;

            if (_mainpage.cboSenseofRotetion.SelectedIndex == 4)
            {
                // Grows by 12 per frame in mode 4, so it reaches 120 after ten frames and the zoom
                // phase begins.
                this._rotateCircle += this._rtAngleY;
                if (this._rotateCircle >= 120)
                {
                    if (isAnimation)
                    {
                        // First zoom frame. Take the picture's aspect ratio, then copy its source
                        // and starting angles from _DicProjectValue onto the zoom image.
                        double widthOfImage = this._SourceImages[animationBitmapIndex].Wb.PixelWidth;
                        double heightOfImage = this._SourceImages[animationBitmapIndex].Wb.PixelHeight;
                        this._rate = widthOfImage / heightOfImage;
                        this._imageZoom.Source = this._SourceImages[animationBitmapIndex].Wb;
                        this._imageZoomProjection.RotationX = _DicProjectValue[animationBitmapIndex].X;
                        this._imageZoomProjection.RotationY = _DicProjectValue[animationBitmapIndex].Y;
                        // The back face starts at -180, twice the 90 of the other turned faces. It
                        // therefore steps 20 degrees and still takes nine frames, like a 90-degree
                        // face at 10. Example: -180, -160, ..., -20, then 0.
                        if (_imageZoomProjection.RotationX == -180)
                        {
                            _theRateofAdd = 20;
                        }
                        else
                        {
                            _theRateofAdd = 10;
                        }
                        // Collapse every cube face so frames in this phase show only the zoom
                        // image.
                        this._imageZoom.Visibility = Visibility.Visible;
                        this._imageLeft.Visibility = Visibility.Collapsed;
                        this._imageRight.Visibility = Visibility.Collapsed;
                        this._imageFront.Visibility = Visibility.Collapsed;
                        this._imageBack.Visibility = Visibility.Collapsed;
                        this._imageTop.Visibility = Visibility.Collapsed;
                        this._imageBottom.Visibility = Visibility.Collapsed;
                        isAnimation = false;
                    }
                    // Turn the zoom image back to flat one axis at a time, X before Y, returning
                    // one frame per step. A value within 10 degrees snaps to 0, so the integer
                    // tests end at exactly zero. Example: 90 at 10 per frame gives 80, ..., 10,
                    // then 0.
                    if((int)_imageZoomProjection.RotationX > 0)
                    {
                        if ((int)_imageZoomProjection.RotationX <= 10)
                        {
                            _imageZoomProjection.RotationX = 0;
                        }
                        else
                        {
                            _imageZoomProjection.RotationX -= _theRateofAdd;
                        }
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    if ((int)_imageZoomProjection.RotationX < 0)
                    {
                        if ((int)_imageZoomProjection.RotationX >= -10)
                        {
                            _imageZoomProjection.RotationX = 0;
                        }
                        else
                        {
                            _imageZoomProjection.RotationX += _theRateofAdd;
                        }
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    if ((int)_imageZoomProjection.RotationY > 0)
                    {
                        if ((int)_imageZoomProjection.RotationY <= 10)
                        {
                            _imageZoomProjection.RotationY = 0;
                        }
                        else
                        {
                            _imageZoomProjection.RotationY -= _theRateofAdd;
                        }
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    if ((int)_imageZoomProjection.RotationY < 0)
                    {
                        if ((int)_imageZoomProjection.RotationY >= -10 )
                        {
                            _imageZoomProjection.RotationY = 0;
                        }
                        else
                        {
                            _imageZoomProjection.RotationY += _theRateofAdd;
                        }
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    // Once the image is flat, grow it for five frames. The width grows by 20 and
                    // the height by 20 divided by the ratio, and left and top move back by half of
                    // each growth to keep it centred. Example: a 300 by 200 picture (ratio 1.5)
                    // gains 20 by 13.3 per frame and shifts left 10 and up 6.7, for 100 by 66.7
                    // over five frames.
                    if (_times < 5)
                    {
                        if (_rate >= 1)
                        {
                            _imageZoom.Width += 20;
                            _imageZoom.Height += 20 / _rate;
                            _imageZoom.SetValue(Canvas.LeftProperty, Canvas.GetLeft(_imageZoom) - 10);
                            _imageZoom.SetValue(Canvas.TopProperty, Canvas.GetTop(_imageZoom) - 20 / _rate / 2);

                        }
                        else
                        {
                            _imageZoom.Width += 20 * _rate;
                            _imageZoom.Height += 20;
                            _imageZoom.SetValue(Canvas.LeftProperty, Canvas.GetLeft(_imageZoom) - 20 * _rate / 2);
                            _imageZoom.SetValue(Canvas.TopProperty, Canvas.GetTop(_imageZoom) - 10);
                        }
                        _times++;
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    // Hold the enlarged picture for four more frames, counts 5 to 8.
                    if (_times >= 5 && _times < 9)
                    {
                        _times++;
                        bmp = new WriteableBitmap(_LayoutRoot, null);
                        bmp.Invalidate();
                        return bmp;
                    }
                    // Phase done. Put the zoom image back at face size and position, show the
                    // faces, and restart the angle count. This frame then falls through to the
                    // normal rotation below.
                    _times = 0;
                    this._imageZoom.Visibility = Visibility.Collapsed;
                    this._imageZoom.Width = this._imageWidth;
                    this._imageZoom.Height = this._imageHeight;
                    this._imageZoom.SetValue(Canvas.LeftProperty, (this._LayoutRoot.Width - this._imageWidth) / 2);
                    this._imageZoom.SetValue(Canvas.TopProperty, (this._LayoutRoot.Height - this._imageHeight) / 2);
                    this._imageLeft.Visibility = Visibility.Visible;
                    this._imageRight.Visibility = Visibility.Visible;
                    this._imageFront.Visibility = Visibility.Visible;
                    this._imageBack.Visibility = Visibility.Visible;
                    this._imageTop.Visibility = Visibility.Visible;
                    this._imageBottom.Visibility = Visibility.Visible;
                    _rotateCircle = 0;
                    isAnimation = true;
                    // animationBitmapIndex also indexes _DicProjectValue, which only has keys 0 to
                    // 5; _SourceImages holds six entries, so the index wraps after 5.
                    if (animationBitmapIndex >= _SourceImages.Count - 1)
                    {
                        animationBitmapIndex = 0;
                    }
                    else
                    {
                        animationBitmapIndex++;
                    }
                }
            }
            // Angles keep growing and are never wrapped into 0 to 360, so the z-order windows
            // below are compared against running totals.
            _imageTopProjection.RotationY += _rtAngleY;
            _imageBottomProjection.RotationY += _rtAngleY;
            _imageFrontProjection.RotationY += _rtAngleY;
            _imageBackProjection.RotationY += _rtAngleY;

            // The side wrappers take only the Y step. Their share of an X turn is given as an
            // in-plane spin, in opposite directions, through the RotateTransforms.
            _gridLeftProjection.RotationY += _rtAngleY;
            _gridRightProjection.RotationY += _rtAngleY;

            _imageTopProjection.RotationX += _rtAngleX;
            _imageBottomProjection.RotationX += _rtAngleX;
            _imageFrontProjection.RotationX += _rtAngleX;
            _imageBackProjection.RotationX += _rtAngleX;

            _rotateImageLeft.Angle -= _rtAngleX;
            _rotateImageRight.Angle += _rtAngleX;

            switch (sense)
            {
                case Sense.Horizontal:
                    // The count check only passes on the first frame of a mode: six faces and the
                    // zoom image. After two faces are removed the count drops below seven, so this
                    // never runs again.
                    if (this._LayoutRoot.Children.Count == 7)
                    {
                        // A pure Y spin does not show the top and bottom. Removing index 1 before
                        // index 0 keeps index 0 pointing at the top face.
                        this._LayoutRoot.Children.RemoveAt(1);
                        this._LayoutRoot.Children.RemoveAt(0);
                    }
                    // Back starts at 0 about Y, so at 12 per frame it is at 12n after n frames. It
                    // enters the window at 96 on frame 8 and leaves after 264 on frame 22. Inside
                    // the window it draws above the front (z 7); outside it goes below (z -1).
                    if (this._imageBackProjection.RotationY > 90 && this._imageBackProjection.RotationY < 270)
                    {
                        Canvas.SetZIndex(this._imageBack, 7);
                    }
                    else if (this._imageBackProjection.RotationY <= 90 || this._imageBackProjection.RotationY >= 270)
                    {
                        Canvas.SetZIndex(this._imageBack, -1);
                    }
                    // Right starts at -90, so it is inside this window from the first frame (-78)
                    // through frame 14 (78). Its z 6 keeps it under the back, which has z 7,
                    // whenever both are lifted.
                    if (this._gridRightProjection.RotationY > -90 && this._gridRightProjection.RotationY < 90)
                    {
                        Canvas.SetZIndex(this._gridRight, 6);
                    }
                    else
                    {
                        Canvas.SetZIndex(this._gridRight, -2);
                    }
                    // Left starts at 90, so it is lifted (z 5) from frame 16 (282) through frame
                    // 29 (438). The three distinct raised values keep a fixed order wherever
                    // windows overlap.
                    if (this._gridLeftProjection.RotationY > 270 && this._gridLeftProjection.RotationY < 450)
                    {
                        Canvas.SetZIndex(this._gridLeft, 5);
                    }
                    else if (this._gridLeftProjection.RotationY <= 270 || this._gridLeftProjection.RotationY >= 450)
                    {
                        Canvas.SetZIndex(this._gridLeft, -3);
                    }
                    break;
                case Sense.Vertical:
                    if (this._LayoutRoot.Children.Count == 7)
                    {
                        // A pure X spin does not show the sides. Removing index 5 before index 4
                        // takes out the right wrapper, then the left, without shifting the second
                        // index.
                        this._LayoutRoot.Children.RemoveAt(5);
                        this._LayoutRoot.Children.RemoveAt(4);
                    }
                    // Top starts at -90 about X and stays in this window from its first frame
                    // (-78) until it reaches 90.
                    if (this._imageTopProjection.RotationX > -90 && this._imageTopProjection.RotationX < 90)
                    {
                        Canvas.SetZIndex(this._imageTop, 7);
                    }
                    else if (this._imageTopProjection.RotationX <= -90 || this._imageTopProjection.RotationX >= 90)
                    {
                        Canvas.SetZIndex(this._imageTop, -1);
                    }
                    // Bottom starts at 90, so it reaches the window after 270 on frame 16 (282)
                    // and stays through frame 29 (438).
                    if (this._imageBottomProjection.RotationX > 270 && this._imageBottomProjection.RotationX < 450)
                    {
                        Canvas.SetZIndex(this._imageBottom, 6);
                    }
                    else if (this._imageBottomProjection.RotationX <= 270 || this._imageBottomProjection.RotationX >= 450)
                    {
                        Canvas.SetZIndex(this._imageBottom, -2);
                    }
                    // Back starts at -180 about X and is lifted from frame 8 (-84) until it
                    // reaches 90.
                    if (this._imageBackProjection.RotationX > -90 && this._imageBackProjection.RotationX < 90)
                    {
                        Canvas.SetZIndex(this._imageBack, 5);
                    }
                    else if (this._imageBackProjection.RotationX <= -90 || this._imageBackProjection.RotationX >= 90)
                    {
                        Canvas.SetZIndex(this._imageBack, -3);
                    }
                    break;
                // No faces are removed in this mode, and the top and bottom z-indexes are left
                // unchanged. Each window matches the Horizontal one, plus a second window 360
                // degrees later.
                default: // SeeAllSide
                    if (this._imageBackProjection.RotationY > 90 && this._imageBackProjection.RotationY < 270 || this._imageBackProjection.RotationY > 450 && this._imageBackProjection.RotationY < 630)
                    {
                        Canvas.SetZIndex(this._imageBack, 7);
                    }
                    else
                    {
                        Canvas.SetZIndex(this._imageBack, -1);
                    }
                    if (this._gridRightProjection.RotationY > -90 && this._gridRightProjection.RotationY < 90 || this._gridRightProjection.RotationY > 270 && this._gridRightProjection.RotationY < 450)
                    {
                        Canvas.SetZIndex(this._gridRight, 6);
                    }
                    else
                    {
                        Canvas.SetZIndex(this._gridRight, -2);
                    }
                    if (this._gridLeftProjection.RotationY > 270 && this._gridLeftProjection.RotationY < 450 || this._gridLeftProjection.RotationY > 630 && this._gridLeftProjection.RotationY < 810)
                    {
                        Canvas.SetZIndex(this._gridLeft, 5);
                    }
                    else if (this._gridLeftProjection.RotationY <= 270 || this._gridLeftProjection.RotationY >= 450 && this._gridLeftProjection.RotationY <= 630 || this._gridLeftProjection.RotationY >= 810)
                    {
                        Canvas.SetZIndex(this._gridLeft, -3);
                    }
                    break;
            }

            bmp = new WriteableBitmap(_LayoutRoot, null);
            bmp.Invalidate();
            return bmp;
        }
        /// <summary>
        /// Maps the combo index to per-frame steps and a Sense. Indexes 2, 3 and 4 set up the same
        /// 45-degree tilt. They differ only in where InitSourceImage takes pictures and in the zoom
        /// cycle that Rotate3DCube runs for index 4. Any other index changes nothing, leaving
        /// _rtAngleY 12, _rtAngleX 0 and the enum default Horizontal.
        /// </summary>
        private void SetSenseOfRotation()
        {
            switch (_mainpage.cboSenseofRotetion.SelectedIndex)
            {
                case 0:
                    _rtAngleY = 12;
                    _rtAngleX = 0;
                    _SelectSenseRotate = Sense.Horizontal;
                    break;
                case 1:
                    // Upright side pictures at the start, so the opposite spins added each frame
                    // begin from 0.
                    _rotateImageLeft.Angle = 0;
                    _rotateImageRight.Angle = 0;
                    _rtAngleY = 0;
                    _rtAngleX = 12;
                    _SelectSenseRotate = Sense.Vertical;

                    break;
                case 2:
                    // New starting X angles for the four X-axis faces, plus a 45-degree in-plane
                    // turn of both side pictures, so the Y spin shows the cube at a tilt.
                    _imageTopProjection.RotationX = -135;
                    _imageBottomProjection.RotationX = -45;
                    _imageFrontProjection.RotationX = 45;
                    _imageBackProjection.RotationX = 135;
                    _rotateImageLeft.Angle = 45;
                    _rotateImageRight.Angle = 45;
                    _rtAngleY = 12;
                    _rtAngleX = 0;
                    _SelectSenseRotate = Sense.SeeAllSide;

                    break;
                case 3:
                    _imageTopProjection.RotationX = -135;
                    _imageBottomProjection.RotationX = -45;
                    _imageFrontProjection.RotationX = 45;
                    _imageBackProjection.RotationX = 135;
                    _rotateImageLeft.Angle = 45;
                    _rotateImageRight.Angle = 45;
                    _rtAngleY = 12;
                    _rtAngleX = 0;
                    _SelectSenseRotate = Sense.SeeAllSide;
                    break;
                case 4:
                    _imageTopProjection.RotationX = -135;
                    _imageBottomProjection.RotationX = -45;
                    _imageFrontProjection.RotationX = 45;
                    _imageBackProjection.RotationX = 135;
                    _rotateImageLeft.Angle = 45;
                    _rotateImageRight.Angle = 45;
                    _rtAngleY = 12;
                    _rtAngleX = 0;
                    _SelectSenseRotate = Sense.SeeAllSide;
                    break;
            }
        }
    }
}
