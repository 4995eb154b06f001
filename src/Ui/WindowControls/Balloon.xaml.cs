/*
 * Shows a WPF window that hosts a given control next to an anchor panel in another window. The
 * constructor places it from the anchor's screen position plus the offsets. It then makes the
 * anchor's window its owner and subscribes to that window's moves, so AnkorWindowLocationChanged
 * repeats the same placement.
 */
using MELNORIX.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für Balloon.xaml
    /// </summary>
    public partial class Balloon : Window
    {
        private readonly int HorizontalOffset;
        private readonly int VerticalOffset;
        private readonly Panel Ankor;
        private readonly Control BalloonContent;

        public Balloon(Panel ankor, Control content, int horizontalOffset, int verticalOffset)
        {
            InitializeComponent();

            this.HorizontalOffset = horizontalOffset;
            this.VerticalOffset = verticalOffset;
            this.Ankor = ankor;
            this.BalloonContent = content;

            this.Content.Children.Add(content);

            // Example: an anchor at X 200, a horizontal offset of 10 and a Polygon_Left left
            // margin of 20 give Left 190.
            var ankorPosition = GetControlPosition(this.Ankor);
            this.Left = ankorPosition.X + this.HorizontalOffset - this.Polygon_Left.Margin.Left;
            this.Top = ankorPosition.Y + this.VerticalOffset;

            Window ankorParentWindow = Window.GetWindow(ankor);

            ankorParentWindow.LocationChanged += new EventHandler(AnkorWindowLocationChanged);
            this.Owner = ankorParentWindow;
        }

        private Point GetControlPosition(Panel control)
        {
            Point relativeLocation = control.PointToScreen(new Point(0, 0));
            // PointToScreen returns device pixels, and TransformFromDevice converts them to the
            // device-independent units that Left and Top use, so at 150% scaling a screen X of 300
            // becomes 200. The anchor must already be displayed for a presentation source to
            // exist.
            var deviceLocationOverlay = PresentationSource.FromVisual(control).CompositionTarget.TransformFromDevice;

            return deviceLocationOverlay.Transform(relativeLocation);
        }

        private void AnkorWindowLocationChanged(object sender, EventArgs e)
        {
            var ankorPosition = GetControlPosition(this.Ankor);
            this.Left = ankorPosition.X + this.HorizontalOffset - this.Polygon_Left.Margin.Left;
            this.Top = ankorPosition.Y + this.VerticalOffset;
        }

        public Control GetContent()
        {
            return this.BalloonContent;
        }
    }
}
