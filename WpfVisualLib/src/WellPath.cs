/*
 * Holds a named, colored path as a list of Point3D points, a list of Point4D data and a list of
 * Point3D symbols.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
    public class WellPath
    {
        public string Name { get; set; }
        public Color WellColor { get; set; }
        public int NumberOfDataPoints
        {
            get
            {
                // The count is taken from ActiveData, not from Points, and is 0 when ActiveData is
                // null.
                if (ActiveData != null)
                {
                    return ActiveData.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public List<Point3D> Points { get; set; }
        public List<Point4D> ActiveData { get; set; }
        public List<Point3D> Symbols { get; set; }
    }
}
