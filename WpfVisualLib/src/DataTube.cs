/*
 * Holds a segment between two 3D points and one numeric value, all of which can be reassigned
 * after construction.
 */
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
	public class DataTube
	{
        public Point3D Start { get; set; }
        public Point3D Stop { get; set; }
        public double Value { get; set; }

        public DataTube(Point3D start, Point3D stop, double v)
        {
            Start = start;
            Stop = stop;
            Value = v;
        }
	}
}
