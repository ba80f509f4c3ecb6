using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
    /// <summary>
    /// One edge of the 3D box: maps values from Start to Stop onto the rect's size along the axis,
    /// and gives the calibration points along it.
    /// </summary>
    public class Axis3DControl : WpfVisualLibViewModelBase
    {
        public string AxisTitle
        {
            get { return axisTitle; }
            set
            {
                axisTitle = value;
                this.OnPropertyChanged("AxisTitle");
            }
        }

        public double Start
        {
            get { return start; }
            set
            {
                start = value;
                this.OnPropertyChanged("Start");
            }
        }

        public double Stop
        {
            get { return stop; }
            set
            {
                stop = value;
                this.OnPropertyChanged("Stop");
            }
        }

        /// <summary>
        /// Number of long ticks from Start to Stop; a short tick lies halfway between two of them.
        /// </summary>
        public int TickCount
        {
            get { return tickCount; }
            set
            {
                tickCount = value;
                this.OnPropertyChanged("TickCount");
            }
        }

        /// <summary>
        /// The rect's size along the axis, in pixels.
        /// </summary>
        public double Length
        {
            get { return length; }
        }

        /// <summary>
        /// Pixels per unit of value. With length 500 and range 0 to 1 it is 500. It becomes
        /// infinite when Start equals Stop.
        /// </summary>
        public double Scale
        {
            get { return length / (stop - start); }
        }

        /// <summary>
        /// Where the title goes: the middle of the rect's edge along the axis.
        /// </summary>
        public Point3D TitlePosition
        {
            get { return titlePosition; }
        }

        private string axisTitle = "";
        private double start = 0.0;
        private double stop = 1.0;
        private int tickCount = 6;
        private double length = 500.0;
        private Point3D titlePosition = new Point3D(250.0, 0.0, 0.0);

        public Axis3DControl()
        {
        }

        /// <summary>
        /// The axis runs along the rect's edge of the type, with values from start to stop.
        /// </summary>
        public Axis3DControl(Rect3D rect, AxisType type, string title, double start, double stop)
        {
            AxisTitle = title;
            Start = start;
            Stop = stop;

            switch (type)
            {
                case AxisType.X:
                    length = rect.SizeX;
                    titlePosition = new Point3D(rect.X + rect.SizeX / 2.0, rect.Y, rect.Z);
                    break;

                case AxisType.Y:
                    length = rect.SizeY;
                    titlePosition = new Point3D(rect.X, rect.Y + rect.SizeY / 2.0, rect.Z);
                    break;

                case AxisType.Z:
                    length = rect.SizeZ;
                    titlePosition = new Point3D(rect.X, rect.Y, rect.Z + rect.SizeZ / 2.0);
                    break;
            }
        }

        /// <summary>
        /// Distance in pixels from the axis start to the value, a number or a tick's Value.
        /// </summary>
        public double ToPixels(object value)
        {
            return (Convert.ToDouble(value) - start) * Scale;
        }

        /// <summary>
        /// True when the value lies between Start and Stop, either way round, ends included.
        /// </summary>
        public bool IsIn(double value)
        {
            return value >= Math.Min(start, stop) && value <= Math.Max(start, stop);
        }

        /// <summary>
        /// Long ticks from Start to Stop, the last one on Stop, with a short tick halfway between
        /// each two. Nothing for a range that is empty or not finite.
        /// </summary>
        public IEnumerable<AxisTick> Ticks()
        {
            if (double.IsNaN(start) || double.IsInfinity(start) || double.IsNaN(stop) || double.IsInfinity(stop))
                yield break;

            if (start == stop || TickCount < 2)
                yield break;

            double tickStep = (stop - start) / (TickCount - 1);

            for (int i = 0; i < TickCount; i++)
            {
                if (i > 0)
                    yield return new AxisTick(start + tickStep * (i - 0.5), false);

                yield return new AxisTick(start + tickStep * i, true);
            }
        }
    }
}
