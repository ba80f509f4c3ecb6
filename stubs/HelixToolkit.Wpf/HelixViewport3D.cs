// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib's views use, written from them. The viewport is a plain one: a camera that frames
// the content once it is loaded, and lights; no mouse handling.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : Decorator
    {
        public static readonly DependencyProperty ShowCoordinateSystemProperty = DependencyProperty.Register(
            "ShowCoordinateSystem", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false, (d, e) => ((HelixViewport3D)d).UpdateCoordinateSystem()));

        private readonly Viewport3D viewport = new Viewport3D();
        private readonly ModelVisual3D lights = new ModelVisual3D();
        private readonly ModelVisual3D coordinateSystem = new ModelVisual3D();
        private double extent = 1.0;

        public HelixViewport3D()
        {
            var lightGroup = new Model3DGroup();
            lightGroup.Children.Add(new AmbientLight(Color.FromRgb(96, 96, 96)));
            lightGroup.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -2, -3)));
            lights.Content = lightGroup;
            viewport.Children.Add(lights);
            viewport.Children.Add(coordinateSystem);
            viewport.Camera = new PerspectiveCamera(new Point3D(10, 10, 10), new Vector3D(-1, -1, -1), new Vector3D(0, 0, 1), 45);
            Child = viewport;
            Loaded += (s, e) => Frame();
        }

        public Visual3DCollection Children
        {
            get { return viewport.Children; }
        }

        /// <summary>
        /// Shows the X (red), Y (green) and Z (blue) axes at the origin.
        /// </summary>
        public bool ShowCoordinateSystem
        {
            get { return (bool)GetValue(ShowCoordinateSystemProperty); }
            set { SetValue(ShowCoordinateSystemProperty, value); }
        }

        /// <summary>
        /// Looks at the middle of the content from a diagonal, far enough away to see all of it.
        /// </summary>
        private void Frame()
        {
            Rect3D bounds = Rect3D.Empty;
            foreach (Visual3D visual in viewport.Children)
            {
                if (visual != lights && visual != coordinateSystem)
                    bounds.Union(VisualTreeHelper.GetDescendantBounds(visual));
            }
            if (bounds.IsEmpty)
                return;

            var size = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            extent = Math.Max(size.Length, 1e-6);
            Point3D center = bounds.Location + size / 2;
            var direction = new Vector3D(-1, -1.5, -1);
            direction.Normalize();
            viewport.Camera = new PerspectiveCamera(center - direction * extent * 1.5, direction, new Vector3D(0, 0, 1), 45);
            UpdateCoordinateSystem();
        }

        private void UpdateCoordinateSystem()
        {
            if (!ShowCoordinateSystem)
            {
                coordinateSystem.Content = null;
                return;
            }
            var group = new Model3DGroup();
            double length = extent / 5;
            AddArrow(group, new Vector3D(length, 0, 0), Colors.Red);
            AddArrow(group, new Vector3D(0, length, 0), Colors.Green);
            AddArrow(group, new Vector3D(0, 0, length), Colors.Blue);
            coordinateSystem.Content = group;
        }

        private static void AddArrow(Model3DGroup group, Vector3D axis, Color color)
        {
            var builder = new MeshBuilder();
            builder.AddTube(new[] { new Point3D(0, 0, 0), axis.ToPoint3D() }, axis.Length / 30, 10, false, true, true);
            group.Children.Add(new GeometryModel3D(builder.ToMesh(), MaterialHelper.CreateMaterial(new SolidColorBrush(color))));
        }
    }
}
