using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Editor.Controls
{
    public partial class ColorPicker : UserControl
    {
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Defaults to black. Every change, whether from code or a palette click, repaints the
        /// brdPickedColor swatch.
        /// </summary>
        public static DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker), new PropertyMetadata(Colors.Black, OnSelectedColorPropertyChanged));

        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = d as ColorPicker;
            if (colorPicker != null)
            {
                colorPicker.brdPickedColor.Background = new SolidColorBrush((Color)e.NewValue);
            }
        }

        public ColorPicker()
        {
            InitializeComponent();
            // Fills cnvColors with a 6x6x6 grid: levels 0, 51, 102, 153, 204 and 255 per channel
            // give 216 cells.
            this.Loaded += delegate(object s, RoutedEventArgs e)
            {
                int cellWidth = 15;
                int x = 0, y = 0, i = 0;
                for (int c = 0; c <= 255; c += 51)
                {
                    for (int c2 = 0; c2 <= 255; c2 += 51)
                    {
                        for (int c3 = 0; c3 <= 255; c3 += 51)
                        {
                            Border brd = new Border()
                            {
                                Background = new SolidColorBrush(Color.FromArgb(255, (byte)c, (byte)c2, (byte)c3)),
                                BorderThickness = new Thickness(0),
                                Margin = new Thickness(1),
                                Width = cellWidth,
                                Height = cellWidth,
                                Cursor = Cursors.Hand
                            };
                            brd.MouseLeftButtonDown += delegate(object sender2, MouseButtonEventArgs e2)
                            {
                                // Reads the colour back from the cell's own brush, so
                                // SelectedColor always equals the cell's colour.
                                this.SelectedColor = ((SolidColorBrush)brd.Background).Color;
                                ppColors.IsOpen = false;
                            };

                            i++;
                            cnvColors.Children.Add(brd);
                            Canvas.SetLeft(brd, x);
                            Canvas.SetTop(brd, y);
                            // Each column holds six cells, one per blue level of a fixed red/green
                            // pair. The pitch is 15 + 2 = 17 px (1 px margin each side), so 36
                            // columns span x = 0 to 595.
                            if (i >= 6)
                            {
                                y = 0;
                                x += cellWidth + 2;
                                i = 0;
                            }
                            else
                            {
                                y += cellWidth + 2;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Clicking the swatch opens the palette popup, and clicking a cell closes it.
        /// </summary>
        private void brdPickedColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ppColors.IsOpen = true;
        }
    }
}
