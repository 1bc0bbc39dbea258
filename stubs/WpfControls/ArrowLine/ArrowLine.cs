// Stand-in for the arrow shape of the host's WPF control library (Ixvatro.Windows.Controls), which
// is not here.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixvatro.Windows.Controls.ArrowLine
{
    /// <summary>
    /// A line from (X1, Y1) to (X2, Y2) with an arrowhead at (X2, Y2).
    /// </summary>
    public class ArrowLine : Shape
    {
        private const double ArrowheadLength = 10;
        private const double ArrowheadAngle = 25;

        public static readonly DependencyProperty X1Property = RegisterCoordinate("X1");
        public static readonly DependencyProperty Y1Property = RegisterCoordinate("Y1");
        public static readonly DependencyProperty X2Property = RegisterCoordinate("X2");
        public static readonly DependencyProperty Y2Property = RegisterCoordinate("Y2");

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        /// <summary>
        /// Sets all four coordinates to 0, so nothing is drawn.
        /// </summary>
        public void Clear()
        {
            X1 = 0;
            Y1 = 0;
            X2 = 0;
            Y2 = 0;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point start = new Point(X1, Y1);
                Point end = new Point(X2, Y2);
                StreamGeometry geometry = new StreamGeometry();

                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, false, false);
                    context.LineTo(end, true, false);

                    Vector back = start - end;
                    if (back.Length > 0)
                    {
                        // The two barbs run back along the line, turned either way.
                        back.Normalize();
                        back *= ArrowheadLength;
                        Matrix turn = Matrix.Identity;
                        turn.Rotate(ArrowheadAngle);
                        context.BeginFigure(end + back * turn, false, false);
                        context.LineTo(end, true, false);
                        turn.Rotate(-2 * ArrowheadAngle);
                        context.LineTo(end + back * turn, true, false);
                    }
                }

                geometry.Freeze();
                return geometry;
            }
        }

        private static DependencyProperty RegisterCoordinate(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));
        }
    }
}
