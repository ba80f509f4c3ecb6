// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib's views use, written from them.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A text label of the given height centred at Position, running along X with its top
    /// towards Z, readable from both sides.
    /// </summary>
    public class TextVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty TextProperty = Register("Text", typeof(string), null);
        public static readonly DependencyProperty PositionProperty = Register("Position", typeof(Point3D), new Point3D());
        public static readonly DependencyProperty ForegroundProperty = Register("Foreground", typeof(Brush), Brushes.Black);
        public static readonly DependencyProperty HeightProperty = Register("Height", typeof(double), 10.0);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Point3D Position { get { return (Point3D)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(TextVisual3D),
                new PropertyMetadata(defaultValue, (d, e) => ((TextVisual3D)d).UpdateModel()));
        }

        private void UpdateModel()
        {
            Content = string.IsNullOrEmpty(Text) ? null
                : TextCreator.CreateTextLabelModel3D(Text, Foreground, true, Height, Position, new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
        }
    }
}
