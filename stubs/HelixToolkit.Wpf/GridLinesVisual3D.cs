// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib's views use, written from them.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A rectangular grid of lines in the plane through Center with the given Normal. Length runs
    /// along X, or along Z when the normal is X; Width runs across it. A line lies every
    /// MinorDistance, and every MajorDistance it is twice as thick.
    /// </summary>
    public class GridLinesVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point3D), new Point3D());
        public static readonly DependencyProperty NormalProperty = Register("Normal", typeof(Vector3D), new Vector3D(0, 0, 1));
        public static readonly DependencyProperty LengthProperty = Register("Length", typeof(double), 200.0);
        public static readonly DependencyProperty WidthProperty = Register("Width", typeof(double), 200.0);
        public static readonly DependencyProperty MajorDistanceProperty = Register("MajorDistance", typeof(double), 10.0);
        public static readonly DependencyProperty MinorDistanceProperty = Register("MinorDistance", typeof(double), 2.5);
        public static readonly DependencyProperty ThicknessProperty = Register("Thickness", typeof(double), 0.1);
        public static readonly DependencyProperty FillProperty = Register("Fill", typeof(Brush), Brushes.Gray);

        public Point3D Center { get { return (Point3D)GetValue(CenterProperty); } set { SetValue(CenterProperty, value); } }
        public Vector3D Normal { get { return (Vector3D)GetValue(NormalProperty); } set { SetValue(NormalProperty, value); } }
        public double Length { get { return (double)GetValue(LengthProperty); } set { SetValue(LengthProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double MajorDistance { get { return (double)GetValue(MajorDistanceProperty); } set { SetValue(MajorDistanceProperty, value); } }
        public double MinorDistance { get { return (double)GetValue(MinorDistanceProperty); } set { SetValue(MinorDistanceProperty, value); } }
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }

        public GridLinesVisual3D()
        {
            UpdateModel();
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(GridLinesVisual3D),
                new PropertyMetadata(defaultValue, (d, e) => ((GridLinesVisual3D)d).UpdateModel()));
        }

        private void UpdateModel()
        {
            Vector3D normal = Normal;
            if (normal.LengthSquared == 0 || MinorDistance <= 0 || double.IsInfinity(MinorDistance) || double.IsNaN(MinorDistance))
            {
                Content = null;
                return;
            }
            normal.Normalize();
            // Helix's GridLinesVisual3D takes this direction from its LengthDirection property,
            // which this stub lacks. Here it is always X, or Z when the normal lies along X,
            // projected into the plane.
            Vector3D along = Math.Abs(Vector3D.DotProduct(normal, new Vector3D(1, 0, 0))) > 0.99 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0);
            along -= Vector3D.DotProduct(along, normal) * normal;
            along.Normalize();
            Vector3D across = Vector3D.CrossProduct(normal, along);

            var builder = new MeshBuilder();
            AddLines(builder, along, Length, across, Width);
            AddLines(builder, across, Width, along, Length);
            Content = new GeometryModel3D(builder.ToMesh(), MaterialHelper.CreateMaterial(Fill));
        }

        /// <summary>
        /// Lines of the given length along a direction, spaced over the given width across it.
        /// </summary>
        private void AddLines(MeshBuilder builder, Vector3D along, double length, Vector3D across, double width)
        {
            int count = (int)Math.Floor(width / MinorDistance + 1e-9);
            for (int k = 0; k <= count; k++)
            {
                double offset = k * MinorDistance;
                double major = offset / MajorDistance;
                bool isMajor = Math.Abs(major - Math.Round(major)) < 1e-6;
                Point3D middle = Center + across * (offset - width / 2);
                builder.AddTube(new[] { middle - along * length / 2, middle + along * length / 2 },
                    isMajor ? Thickness * 2 : Thickness, 4, false);
            }
        }
    }
}
