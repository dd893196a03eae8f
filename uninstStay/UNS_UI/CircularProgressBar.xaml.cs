/*
 * Draws a circular progress ring whose arcs are built in code and bound from XAML, with the
 * control as its own DataContext. Setting the Progress dependency property runs OnProgressChanged,
 * which raises PropertyChanged for the computed arc and percentage text, because those getters
 * have no change notification of their own. The same step switches ShowImageInsteadOfText on once
 * progress reaches 100.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace uninstStay.UNS_UI
{
    /// <summary>
    /// CircularProgressBar.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class CircularProgressBar : UserControl, INotifyPropertyChanged
    {
        private bool _showImageInsteadOfText;
        public bool ShowImageInsteadOfText
        {
            get { return _showImageInsteadOfText; }
            set
            {
                if (_showImageInsteadOfText != value)
                {
                    _showImageInsteadOfText = value;
                    OnPropertyChanged(nameof(ShowImageInsteadOfText));
                }
            }
        }


        public CircularProgressBar()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Defaults to 0.0; the callback fires only when the value actually changes, so setting the
        /// same value again does not rebuild the arc.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
          DependencyProperty.Register("Progress", typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(0.0, OnProgressChanged));

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as CircularProgressBar)?.UpdateGeometry();
        }

        public string PercentageText
        {
            // The 0 format rounds to a whole number, so 42.6 shows as 43%.
            get { return $"{Progress:0}%"; }
        }

        public Geometry FullCircleGeometry
        {
            get
            {
                // A full 360 degrees would put the end point on the start point, and an arc
                // between equal points draws nothing, so the track stops a thousandth of a degree
                // short.
                return CreateArcGeometry(0, 359.999);
            }
        }

        public Geometry ProgressArcGeometry
        {
            get
            {
                // Example: Progress 25 gives a 90 degree sweep ending at (180, 100); Progress 75
                // gives 270 degrees, which sets IsLargeArc. Values of 100 or more are held just
                // below a full turn.
                double sweepAngle = (Progress / 100.0) * 360;
                if (sweepAngle >= 360) sweepAngle = 359.999;
                return CreateArcGeometry(0, sweepAngle);
            }
        }

        private void UpdateGeometry()
        {
            OnPropertyChanged(nameof(ProgressArcGeometry));
            OnPropertyChanged(nameof(PercentageText));

            // 当进度达到或超过 100% 时，显示图标
            ShowImageInsteadOfText = Progress >= 100.0;
        }

        public void ResetToFull()
        {
            Progress = 100;
        }

        private Geometry CreateArcGeometry(double startAngle, double endAngle)
        {
            const double radius = 80;
            // The arcs are drawn in a 200 by 200 space with centre (100, 100) and radius 80.
            const double center = 100;
            var startPoint = ComputeCartesianCoordinate(new Point(center, center), radius, startAngle);
            var endPoint = ComputeCartesianCoordinate(new Point(center, center), radius, endAngle);
            bool isLargeArc = (Math.Abs(endAngle - startAngle) > 180.0);
            var arcSegment = new ArcSegment
            {
                Point = endPoint,
                Size = new Size(radius, radius),
                IsLargeArc = isLargeArc,
                SweepDirection = SweepDirection.Clockwise
            };
            var pathFigure = new PathFigure
            {
                StartPoint = startPoint,
                Segments = { arcSegment },
                IsClosed = false
            };
            return new PathGeometry { Figures = { pathFigure } };
        }

        private Point ComputeCartesianCoordinate(Point center, double radius, double angle)
        {
            // Subtracting 90 moves angle zero to the top, so angle 0 maps to (100, 20), and since
            // y grows downward a clockwise sweep runs toward the right.
            double angleInRadians = (Math.PI / 180.0) * (angle - 90);
            return new Point(
                center.X + (radius * Math.Cos(angleInRadians)),
                center.Y + (radius * Math.Sin(angleInRadians))
            );
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
