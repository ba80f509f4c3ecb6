/*
 * Pairs a 3D point with a numeric value; both can be changed after construction.
 */
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
    public class LocalQueueNode
    {
        public Point3D Point { get; set; }
        public double Value { get; set; }

        public LocalQueueNode(Point3D p, double v)
        {
            Point = p;
            Value = v;
        }
    }
}
