/*
 * Holds a named 2D grid of surface points, the matching color values and a brush.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
	public class SurfaceDataSet
	{
		public string Name { get; set; }
		public Point3D[,] Points { get; set; }
	    public double[,] ColorValues { get; set; }
		public Brush Brush { get; set; }

		public int NumberOfDataPoints
		{
			get
			{
				if (Points != null)
				{
					// Array Length counts every element, so a 10 by 20 grid gives 200.
					return Points.Length;
				}
				else
				{
					return 0;
				}
			}
		}
	}
}
