/*
 * Holds the state of a 3D scatter scene: the data model, the box size, three grid planes, three
 * axes, and the text and grid styling. Each setter stores the value and calls OnPropertyChanged
 * with the property's name. The constructors and Initialize build a box anchored at the origin,
 * with one grid on each of the XY, XZ and YZ faces and one axis along each direction. SetAxis and
 * SetAxisTitle then adjust a single axis chosen by AxisType. Setting GridLineColor also replaces
 * GridMaterial, which keeps the two matched.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace WpfVisualLib
{
    /// <summary>
    /// This is control/viewmodel class represents 3D Scatter. 3D Scatter is composed of
    /// three grids and axes.
    /// </summary>
    public class Scatter3DControl : WpfVisualLibViewModelBase
    {
        private Model3D dataView;
        /// <summary>
        /// The constructors and Initialize set the three grids to the XY, XZ and YZ planes and the
        /// three axes to X, Y and Z, in that order.
        /// </summary>
        private Grid3DControl firstGrid;
        private Grid3DControl secondGrid;
        private Grid3DControl thirdGrid;
        private Axis3DControl firstAxis;
        private Axis3DControl secondAxis;
        private Axis3DControl thirdAxis;

        /// <summary>
        /// XmlIgnore keeps this Model3D out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public Model3D DataView
        {
            get { return dataView; }
            set
            {
                dataView = value;
                this.OnPropertyChanged("DataView");
            }
        }

        /// <summary>
        /// SizeX, SizeY and SizeZ are only stored values. Changing them later does not rebuild the
        /// grids or axes, which keep the box they were created with.
        /// </summary>
        public double SizeX
        {
            get { return sizeX; }
            set
            {
                sizeX = value;
                this.OnPropertyChanged("SizeX");
            }
        }

        public double SizeY
        {
            get { return sizeY; }
            set
            {
                sizeY = value;
                this.OnPropertyChanged("SizeY");
            }
        }

        public double SizeZ
        {
            get { return sizeZ; }
            set
            {
                sizeZ = value;
                this.OnPropertyChanged("SizeZ");
            }
        }

        public Grid3DControl FirstGrid
        {
            get { return firstGrid; }
            set
            {
                firstGrid = value;
                this.OnPropertyChanged("FirstGrid");
            }
        }

        public Grid3DControl SecondGrid
        {
            get { return secondGrid; }
            set
            {
                secondGrid = value;
                this.OnPropertyChanged("SecondGrid");
            }
        }

        public Grid3DControl ThirdGrid
        {
            get { return thirdGrid; }
            set
            {
                thirdGrid = value;
                this.OnPropertyChanged("ThirdGrid");
            }
        }

        public Axis3DControl FirstAxis
        {
            get { return firstAxis; }
            set
            {
                firstAxis = value;
                this.OnPropertyChanged("FirstAxis");
            }
        }

        public Axis3DControl SecondAxis
        {
            get { return secondAxis; }
            set
            {
                secondAxis = value;
                this.OnPropertyChanged("SecondAxis");
            }
        }

        public Axis3DControl ThirdAxis
        {
            get { return thirdAxis; }
            set
            {
                thirdAxis = value;
                this.OnPropertyChanged("ThirdAxis");
            }
        }

        public double TextSize
        {
            get { return textSize; }
            set
            {
                textSize = value;
                this.OnPropertyChanged("TextSize");
            }
        }

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                this.OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// The new material uses this color at half opacity, the same form as the field default of
        /// Gray at 0.5. Assigning GridMaterial directly afterwards overrides it until the color is
        /// set again.
        /// </summary>
        public Color GridLineColor
        {
            get { return gridLineColor; }
            set
            {
                gridLineColor = value;
                this.OnPropertyChanged("GridLineColor");
                // Update also corresponding grid material
                GridMaterial = new DiffuseMaterial(new SolidColorBrush(gridLineColor) { Opacity = 0.5 });
            }
        }

        public double GridLineThickness
        {
            get { return gridLineThickness; }
            set
            {
                gridLineThickness = value;
                this.OnPropertyChanged("GridLineThickness");
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so it is not written out with the other settings.
        /// </summary>
        [XmlIgnore]
        public Material GridMaterial
        {
            get { return gridMaterial; }
            set
            {
                gridMaterial = value;
                this.OnPropertyChanged("GridMaterial");
            }
        }

        public bool ShowCoordinateSystem
        {
            get { return showCoordinateSystem; }
            set
            {
                showCoordinateSystem = value;
                this.OnPropertyChanged("ShowCoordinateSystem");
            }
        }

        private double sizeX = 500.0;
        private double sizeY = 500.0;
        private double sizeZ = 500.0;
        private double textSize = 12.0;
        private Color textColor = Colors.DimGray;
        private Color gridLineColor = Colors.Gray;
        private double gridLineThickness = 1.0;
        /// <summary>
        /// The GridLineColor setter does not run for field initializers, so this default is spelled
        /// out to match the default line color.
        /// </summary>
        private Material gridMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Gray) { Opacity = 0.5 });
        private bool showCoordinateSystem = true;

        /// <summary>
        /// This contructor creates 3D scatter area of [500; 500; 500] size with major grid step 250, minor grid step 50 and with titles for edges.
        /// </summary>
        public Scatter3DControl()
        {
            // A 500 cube at the origin. Major spacing 250 and minor spacing 50 give two major and
            // ten minor divisions per edge.
            Rect3D rect = new Rect3D(0, 0, 0, 500, 500, 500);

            SizeX = 500.0;
            SizeY = 500.0;
            SizeZ = 500.0;
            FirstGrid = new Grid3DControl(rect, GridType.XY, 500.0 / 2.0, 500.0 / 10.0);
            SecondGrid = new Grid3DControl(rect, GridType.XZ, 500.0 / 2.0, 500.0 / 10.0);
            ThirdGrid = new Grid3DControl(rect, GridType.YZ, 500.0 / 2.0, 500.0 / 10.0);

            FirstAxis = new Axis3DControl(rect, AxisType.X, "X", 0, 1.0);
            SecondAxis = new Axis3DControl(rect, AxisType.Y, "Y", 0, 1.0);
            ThirdAxis = new Axis3DControl(rect, AxisType.Z, "Z", 0, 1.0);
            // Thickness grows by one unit per 1000 of the longest edge but never drops below 1;
            // for 500 this is max(1, 0.5) = 1.
            GridLineThickness = Math.Max(1.0, Math.Max(Math.Max(rect.SizeX, rect.SizeY), rect.SizeZ) / 1000.0);
        }

        /// <summary>
        /// Constructs 3D area. All axes starts from zero and ends at specified size.
        /// </summary>
        /// <param name="sizex">Size of x-axis</param>
        /// <param name="sizey">Size of y-axis</param>
        /// <param name="sizez">Size of z-axis</param>
        /// <param name="xtitle">Title of x-axis</param>
        /// <param name="ytitle">Title of y-axis</param>
        /// <param name="ztitle">Title of z-axis</param>
        /// <param name="ngrid">Number of minor grid divisions along the longest edge</param>
        public Scatter3DControl(double sizex,
            double sizey,
            double sizez, 
            string xtitle,
            string ytitle,
            string ztitle,
            int ngrid)
        {
            // Each major grid step spans this many minor steps.
            int majorExtent = 5;

            SizeX = sizex;
            SizeY = sizey;
            SizeZ = sizez;

            Rect3D rect = new Rect3D(0, 0, 0, sizex, sizey, sizez);

            // Spacings come from the longest edge, so all three planes share one step. For
            // example, sizes 1000, 400 and 200 with ngrid 20 give minor 1000 / 20 = 50 and major
            // 1000 * 5 / 20 = 250. Because the division is in floating point, an ngrid of 0 makes
            // both spacings infinite, or NaN when max is also 0.
            double max = Math.Max(Math.Max(rect.SizeX, rect.SizeY), rect.SizeZ);

            // Every grid gets the same spacings; only the face and the extent differ by GridType.
            FirstGrid = new Grid3DControl(rect, GridType.XY, (max * majorExtent) / ngrid, max / ngrid);
            SecondGrid = new Grid3DControl(rect, GridType.XZ, (max * majorExtent) / ngrid, max / ngrid);
            ThirdGrid = new Grid3DControl(rect, GridType.YZ, (max * majorExtent) / ngrid, max / ngrid);

            FirstAxis = new Axis3DControl(rect, AxisType.X, xtitle, 0, 1.0);
            SecondAxis = new Axis3DControl(rect, AxisType.Y, ytitle, 0, 1.0);
            ThirdAxis = new Axis3DControl(rect, AxisType.Z, ztitle, 0, 1.0);
            // In the example above, max / 1000 = 1, so thickness is 1; a longest edge of 5000
            // gives 5.
            GridLineThickness = Math.Max(1.0, max / 1000.0);
        }

        /// <summary>
        /// Repeats the sized constructor's setup on an existing instance and replaces all three
        /// grids and axes with new objects, each through its setter so a change notification is
        /// raised. Being protected, it lets a derived class rebuild the scene for a new size after
        /// construction.
        /// </summary>
        protected void Initialize(double sizex,
            double sizey, 
            double sizez, 
            string xtitle, 
            string ytitle, 
            string ztitle,
            int ngrid)
        {
            int majorExtent = 5;

            SizeX = sizex;
            SizeY = sizey;
            SizeZ = sizez;

            Rect3D rect = new Rect3D(0, 0, 0, sizex, sizey, sizez);

            double max = Math.Max(Math.Max(rect.SizeX, rect.SizeY), rect.SizeZ);

            FirstGrid = new Grid3DControl(rect, GridType.XY, (max * majorExtent) / ngrid, max / ngrid);
            SecondGrid = new Grid3DControl(rect, GridType.XZ, (max * majorExtent) / ngrid, max / ngrid);
            ThirdGrid = new Grid3DControl(rect, GridType.YZ, (max * majorExtent) / ngrid, max / ngrid);

            FirstAxis = new Axis3DControl(rect, AxisType.X, xtitle, 0, 1.0);
            SecondAxis = new Axis3DControl(rect, AxisType.Y, ytitle, 0, 1.0);
            ThirdAxis = new Axis3DControl(rect, AxisType.Z, ztitle, 0, 1.0);

            GridLineThickness = Math.Max(1.0, max / 1000.0);
        }

        /// <summary>
        /// Sets appropriate axis according to specified type. Changes start and stop values.
        /// </summary>
        /// <param name="type">Axis that will be changed</param>
        /// <param name="start">New start value of specified axis</param>
        /// <param name="stop">New stop value of specified axis</param>
        protected void SetAxis(AxisType type, double start, double stop) 
        {
            // Changes the existing axis object in place instead of replacing it, so this class
            // raises no change notification for FirstAxis, SecondAxis or ThirdAxis here. An
            // AxisType other than X, Y or Z changes nothing. The constructors and Initialize
            // always assign all three axes beforehand.
            switch (type)
            {
                case AxisType.X:
                    FirstAxis.Start = start;
                    FirstAxis.Stop = stop;
                    break;

                case AxisType.Y:
                    SecondAxis.Start = start;
                    SecondAxis.Stop = stop;
                    break;

                case AxisType.Z:
                    ThirdAxis.Start = start;
                    ThirdAxis.Stop = stop;
                    break;
            }
        }

        /// <summary>
        /// Changes title of specified axis.
        /// </summary>
        /// <param name="type">Axis which title will be changed</param>
        /// <param name="title">New title for specified axis</param>
        protected void SetAxisTitle(AxisType type, string title)
        {
            // Uses the same mapping as SetAxis: X, Y and Z go to the first, second and third axis,
            // and any other value is ignored.
            switch (type)
            {
                case AxisType.X:
                    FirstAxis.AxisTitle = title;
                    break;

                case AxisType.Y:
                    SecondAxis.AxisTitle = title;
                    break;

                case AxisType.Z:
                    ThirdAxis.AxisTitle = title;
                    break;
            }
        }
    }
}
