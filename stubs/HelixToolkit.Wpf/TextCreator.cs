// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class TextCreator
    {
        /// <summary>
        /// A flat label: the text drawn on a rectangle of the given height, centred at center,
        /// running along over with its top towards up.
        /// </summary>
        public static GeometryModel3D CreateTextLabelModel3D(string text, Brush brush, bool isDoubleSided, double height, Point3D center, Vector3D over, Vector3D up)
        {
            var block = new TextBlock { Text = text, Foreground = brush, FontSize = 48 };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = block.DesiredSize;
            double width = size.Height > 0 ? height * size.Width / size.Height : height;

            over.Normalize();
            up.Normalize();
            Vector3D halfOver = over * width / 2;
            Vector3D halfUp = up * height / 2;
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { center - halfOver - halfUp, center + halfOver - halfUp, center + halfOver + halfUp, center - halfOver + halfUp },
                TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
            };
            var model = new GeometryModel3D(mesh, new DiffuseMaterial(new VisualBrush(block)));
            if (isDoubleSided)
                model.BackMaterial = model.Material;
            return model;
        }
    }
}
