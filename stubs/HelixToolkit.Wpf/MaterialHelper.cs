// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib calls, written from its callers.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color, double opacity)
        {
            return CreateMaterial(new SolidColorBrush(color) { Opacity = opacity });
        }

        public static Material CreateMaterial(Brush brush)
        {
            return new DiffuseMaterial(brush);
        }
    }

    public static class Media3DExtensions
    {
        public static Vector3D ToVector3D(this Point3D point)
        {
            return new Vector3D(point.X, point.Y, point.Z);
        }

        public static Point3D ToPoint3D(this Vector3D vector)
        {
            return new Point3D(vector.X, vector.Y, vector.Z);
        }
    }
}
