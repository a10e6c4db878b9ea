/*
 * Draws an animated connector on SlideCanvas from the right edge of SlideText to a point just
 * above CountryCombobox, using two lines and a small circle built in code. On Loaded,
 * CalculateAnimatedPoints maps the endpoints into this control's coordinates, CommonOnLoaded
 * styles the shapes and puts them on the canvas, and DynamicPointsApplied plays a one-second
 * storyboard. In that storyboard the first line grows horizontally while the circle slides to the
 * corner, then the second line grows vertically while the circle follows it. While loaded,
 * main-window resizes snap the shapes straight to their finished positions instead of replaying
 * the animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CyviNor.Client.Views.Standard.Elements.Onboarding
{
    /// <summary>
    ///     Interaction logic for OnboardingQuickConnect.xaml
    /// </summary>
    public partial class OnboardingQuckConnect
    {
        #region Animation Storage

        /// <summary>
        /// The shapes and storyboard are created once in the constructor and reused on every load
        /// and resize; the four points hold the last computed positions in this control's
        /// coordinates.
        /// </summary>
        private           Line             _animatedLine1;
        private           Line             _animatedLine2;
        private           Point            _animatedPoint1End;
        private           Point            _animatedPoint1Start;
        private           Point            _animatedPoint2End;
        private           Point            _animatedPoint2Start;
        private           EllipseGeometry  _circleAnimated;
        private           Path             _circlePath;
        private           DoubleAnimation  line1xAnim;
        private           DoubleAnimation  line2yAnim;
        private           PointAnimation   origAnimCenter;
        private           PointAnimation   origAnimPosEnd;
        private           Storyboard       waitSB;

        #endregion

        /// <summary>
        ///     Constructs an OnboardingQuickConnect.
        /// </summary>
        public OnboardingQuckConnect()
        {
            // The resize handler is attached on each Loaded and detached on each Unloaded, so
            // paired loads and unloads never stack subscriptions.
            Loaded += (o, e) => Application.Current.MainWindow.SizeChanged += WindowOnSizeChanged;
            Unloaded += (o, e) => Application.Current.MainWindow.SizeChanged -= WindowOnSizeChanged;
            _animatedLine1 = new Line();
            _animatedLine2 = new Line();
            _circleAnimated = new EllipseGeometry();
            _circlePath = new Path();
            waitSB = new Storyboard();
            Loaded += CommonOnLoaded;
            InitializeComponent();
        }

        private void CalculateAnimatedPoints()
        {
            // TransformToAncestor throws when SlideText is not yet a visual descendant of this
            // control, which is why both callers wrap this method in try/catch. Example: SlideText
            // at (10, 50) sized 200×20 gives a start of (214, 60).
            _animatedPoint1Start = SlideText.TransformToAncestor(this)
                .Transform(new Point(SlideText.ActualWidth + 4, SlideText.ActualHeight / 2));

            _animatedPoint2End = CountryCombobox.TransformToAncestor(this)
                .Transform(new Point(CountryCombobox.ActualWidth - 30, 0));

            // Copying the start's Y makes the first line exactly horizontal, ending 30 units left
            // of CountryCombobox's right edge.
            _animatedPoint2End.Y = _animatedPoint1Start.Y;

            // The corner is both the end of the first line and the start of the second.
            _animatedPoint1End = _animatedPoint2End;

            // Same X as the corner, 10 units above CountryCombobox's top, so the second line is
            // vertical. Continuing the example, a combobox at (150, 120) that is 180 wide gives
            // corner (300, 60) and end (300, 110).
            _animatedPoint2Start = CountryCombobox.TransformToAncestor(this)
                .Transform(new Point(CountryCombobox.ActualWidth - 30, -10));

            // Start points are written here so both the load path and the resize path pick up
            // freshly computed starts.
            _animatedLine1.X1 = _animatedPoint1Start.X;
            _animatedLine1.Y1 = _animatedPoint1Start.Y;

            _animatedLine2.X1 = _animatedPoint1End.X;
            _animatedLine2.Y1 = _animatedPoint1End.Y;
        }

        private void CommonOnLoaded(object o, EventArgs eventArgs)
        {
            if (IsLoaded && IsVisible)
            {
                try
                {
                    // On failure nothing is placed on the canvas, so no connector shows until a
                    // later Loaded succeeds.
                    CalculateAnimatedPoints();
                }
                catch
                {
                    // Load is still happening
                    return;
                }

                _animatedLine1.Stroke = (SolidColorBrush) Application.Current.Resources["GreyBrandColorBrush"];
                _animatedLine1.StrokeThickness = 3;
                // Setting X2/Y2 to the start gives each line zero length, so the storyboard grows
                // them out from their start points.
                _animatedLine1.X2 = _animatedPoint1Start.X;
                _animatedLine1.Y2 = _animatedPoint1Start.Y;

                _animatedLine2.Stroke = (SolidColorBrush) Application.Current.Resources["GreyBrandColorBrush"];
                _animatedLine2.StrokeThickness = 3;
                _animatedLine2.X2 = _animatedPoint1End.X;
                _animatedLine2.Y2 = _animatedPoint1End.Y;

                _circleAnimated.RadiusX = 4;
                _circleAnimated.RadiusY = 4;

                _circlePath.Fill = Brushes.Black;
                _circlePath.StrokeThickness = 3;
                _circlePath.Stroke = (SolidColorBrush) Application.Current.Resources["GreyBrandColorBrush"];
                _circlePath.Data = _circleAnimated;

                // The circle begins at the text end and is carried along both lines by the
                // storyboard.
                _circleAnimated.Center = _animatedPoint1Start;


                // RegisterName throws if the name is already registered and Loaded can fire more
                // than once; the storyboard locates the circle through this name.
                if (FindName("CircleStop") == null)
                    RegisterName("CircleStop", _circleAnimated);


                // Clearing first removes shapes added by an earlier load, since adding a shape
                // that already has a parent panel throws.
                SlideCanvas.Children.Clear();
                SlideCanvas.Children.Add(_animatedLine1);
                SlideCanvas.Children.Add(_animatedLine2);
                SlideCanvas.Children.Add(_circlePath);
                DynamicPointsApplied();
            }
        }

        private void DynamicPointsApplied()
        {
            // Each animation sets only a To value, so it runs from the property's current value,
            // over 500 ms.
            line1xAnim = new DoubleAnimation(_animatedPoint2End.X, new Duration(TimeSpan.FromMilliseconds(500)));
            line2yAnim = new DoubleAnimation(_animatedPoint2Start.Y, new Duration(TimeSpan.FromMilliseconds(500)));

            origAnimPosEnd = new PointAnimation(_animatedPoint2End, new Duration(TimeSpan.FromMilliseconds(500)));
            origAnimCenter = new PointAnimation(_animatedPoint2Start, new Duration(TimeSpan.FromMilliseconds(500)));
            // Timeline: 0–500 ms the first line's X2 grows and the circle reaches the corner;
            // 500–1000 ms the second line's Y2 grows and the circle moves to the end point.
            line1xAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            // Clearing keeps animations from earlier loads from piling up in the reused
            // storyboard.
            waitSB.Children.Clear();
            waitSB.Children.Add(line1xAnim);
            Storyboard.SetTarget(line1xAnim, _animatedLine1);
            Storyboard.SetTargetProperty(line1xAnim, new PropertyPath(Line.X2Property));

            line2yAnim.BeginTime = TimeSpan.FromMilliseconds(500);
            waitSB.Children.Add(line2yAnim);
            Storyboard.SetTarget(line2yAnim, _animatedLine2);
            Storyboard.SetTargetProperty(line2yAnim, new PropertyPath(Line.Y2Property));

            origAnimPosEnd.BeginTime = TimeSpan.FromMilliseconds(0);
            waitSB.Children.Add(origAnimPosEnd);
            Storyboard.SetTargetName(origAnimPosEnd, "CircleStop");
            Storyboard.SetTargetProperty(origAnimPosEnd, new PropertyPath(EllipseGeometry.CenterProperty));

            origAnimCenter.BeginTime = TimeSpan.FromMilliseconds(500);
            waitSB.Children.Add(origAnimCenter);
            Storyboard.SetTargetName(origAnimCenter, "CircleStop");
            Storyboard.SetTargetProperty(origAnimCenter, new PropertyPath(EllipseGeometry.CenterProperty));
            // Passing this control as the containing object lets the name CircleStop resolve in
            // its name scope.
            waitSB.Begin(this);
        }

        private void WindowOnSizeChanged(object o, EventArgs eventArgs)
        {
            if (IsLoaded && IsVisible)
            {
                // Passing null removes any running or held animation, so the local values assigned
                // below take effect.
                _animatedLine1.BeginAnimation(Line.X2Property, null);
                _animatedLine2.BeginAnimation(Line.Y2Property, null);
                _circleAnimated.BeginAnimation(EllipseGeometry.CenterProperty, null);
                try
                {
                    CalculateAnimatedPoints();
                }
                catch
                {
                    // Load is still happening, keep the last known points
                }

                // The finished connector is drawn at once, with no animation on resize.
                _animatedLine1.X1 = _animatedPoint1Start.X;
                _animatedLine1.X2 = _animatedPoint2End.X;
                _animatedLine1.Y1 = _animatedPoint1Start.Y;
                _animatedLine1.Y2 = _animatedPoint2End.Y;

                _animatedLine2.X1 = _animatedPoint1End.X;
                _animatedLine2.X2 = _animatedPoint2Start.X;
                _animatedLine2.Y1 = _animatedPoint1End.Y;
                _animatedLine2.Y2 = _animatedPoint2Start.Y;

                _circleAnimated.Center = _animatedPoint2Start;
            }
        }
    }
}
