/*
 * Builds a 3D plot as a single Model3DGroup and rebuilds it whenever any of the registered
 * dependency properties changes. The plot can hold an axis grid, surfaces drawn as draped gridline
 * tubes and optionally a filled mesh, a flat isopach colour map at the z start level, and well
 * paths with data-coloured tubes, name labels and sample spheres. Every property callback goes
 * through UpdateModel, which swaps the content of the one child visual for the result of
 * CreateModel. The isopach and the well data share one min/max range, so both are coloured on the
 * same DataBrush scale. CreateModel sets IntervalX/Y/Z before it builds the surface gridlines,
 * because GetMeshGrid reads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using HelixToolkit.Wpf;

namespace WpfVisualLib
{
    /// <summary>
    /// Nothing is drawn until XAxis, YAxis and ZAxis are all set. Each axis supplies the Scale,
    /// Length, Start/Stop, Ticks, ToPixels and IsIn values that the builders read.
    /// </summary>
    public class SurfacePlotVisual3D : ModelVisual3D
    {
        /// <summary>
        /// A grid of values with rows along Y and columns along X. NaN cells are left out of the
        /// colour range and are drawn at the low end of DataBrush.
        /// </summary>
        public static readonly DependencyProperty IsopachProperty =
            DependencyProperty.Register(
                "Isopach", typeof(double[,]), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        /// <summary>
        /// Only the Z of each surface point is read; the X and Y placement comes from the grid
        /// index. The dimensions of the first set decide the grid size for every set and for the
        /// isopach, so each set must be at least that large.
        /// </summary>
        public static readonly DependencyProperty SurfacesProperty =
            DependencyProperty.Register(
                "Surfaces", typeof(List<SurfaceDataSet>), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        /// <summary>
        /// Sampled as a texture by values normalized to 0..1, both for the isopach and for the well
        /// data tubes. The default is transparent, so that data stays invisible until a brush is
        /// set.
        /// </summary>
        public static readonly DependencyProperty DataBrushProperty =
            DependencyProperty.Register(
                "DataBrush", typeof(Brush), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(Brushes.Transparent, ModelChanged));

        /// <summary>
        /// Mesh draws only the gridline tubes, in SurfaceMeshColor. Surface draws gridlines in
        /// SurfaceGridlineColor plus a filled mesh in SurfaceMeshColor. Any other value draws no
        /// surface geometry.
        /// </summary>
        public static readonly DependencyProperty SurfaceTypeProperty =
            DependencyProperty.Register(
                "SurfaceType", typeof(SurfaceFillType), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(SurfaceFillType.Surface, ModelChanged));

        /// <summary>
        /// Only assigning a new collection rebuilds the plot. Adding or removing items raises no
        /// dependency property change, so it does not call ModelChanged.
        /// </summary>
        public static readonly DependencyProperty WellsProperty =
            DependencyProperty.Register(
                "Wells", typeof(ObservableCollection<WellPath>), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register(
                "XAxis", typeof(Axis3DControl), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register(
                "YAxis", typeof(Axis3DControl), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        public static readonly DependencyProperty ZAxisProperty =
            DependencyProperty.Register(
                "ZAxis", typeof(Axis3DControl), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(null, ModelChanged));

        /// <summary>
        /// The number of z intervals: IntervalZ is ZAxis.Length divided by this value.
        /// </summary>
        public static readonly DependencyProperty GridZProperty =
            DependencyProperty.Register(
                "GridZ", typeof(int), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(100, ModelChanged));

        /// <summary>
        /// Passed to MeshBuilder.AddTube as the tube diameter for the axis grid lines and the
        /// surface gridlines.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register(
                "LineThickness", typeof(double), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(0.1, ModelChanged));

        /// <summary>
        /// Passed as the tube diameter for well paths. Data tubes use WellRadius + 1 and sample
        /// spheres use WellRadius + 2 as their radius, so both sit outside the path tube.
        /// </summary>
        public static readonly DependencyProperty WellRadiusProperty =
            DependencyProperty.Register(
                "WellRadius", typeof(double), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(0.5, ModelChanged));

        public static readonly DependencyProperty DataBandWidthProperty =
            DependencyProperty.Register(
                "DataBandWidth", typeof(double), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(4.0, ModelChanged));

        /// <summary>
        /// The window length of a running mean over well data values; 0 turns smoothing off.
        /// </summary>
        public static readonly DependencyProperty SmoothProperty =
            DependencyProperty.Register(
                "Smooth", typeof(int), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(0, ModelChanged));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(
                "FontSize", typeof(double), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(12.0, ModelChanged));

        /// <summary>
        /// The colour of the axis grid tubes on the floor and the two walls.
        /// </summary>
        public static readonly DependencyProperty GridMeshColorProperty =
            DependencyProperty.Register(
                "GridMeshColor", typeof(Color), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(Colors.Gray, ModelChanged));



        public static readonly DependencyProperty SurfaceMeshColorProperty =
            DependencyProperty.Register(
                "SurfaceMeshColor", typeof(Color), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(Colors.Blue, ModelChanged));

        public static readonly DependencyProperty SurfaceGridlineColorProperty =
            DependencyProperty.Register(
                "SurfaceGridlineColor", typeof(Color), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(Colors.Black, ModelChanged));

        /// <summary>
        /// A percentage turned into fill opacity as 1 - value/100; for example, 25 gives an opacity
        /// of 0.75. It applies only to the filled surface mesh.
        /// </summary>
        public static readonly DependencyProperty SurfaceGridTransparencyProperty =
            DependencyProperty.Register(
                "SurfaceGridTransparency", typeof(int), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(0, ModelChanged));

        public static readonly DependencyProperty ShowWellsProperty =
            DependencyProperty.Register(
                "ShowWells", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));

        public static readonly DependencyProperty ShowWellLabelsProperty =
            DependencyProperty.Register(
                "ShowWellLabels", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));

        public static readonly DependencyProperty ShowAxesProperty =
            DependencyProperty.Register(
                "ShowAxes", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));

        /// <summary>
        /// Controls the red spheres drawn at each well's Symbols positions.
        /// </summary>
        public static readonly DependencyProperty ShowSamplePointsProperty =
            DependencyProperty.Register(
                "ShowSamplePoints", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));




        /// <summary>
        /// Used as the label text height and as the unit of the label offset; with LabelSize 12 and
        /// a Large offset, a label moves 36 back along each axis.
        /// </summary>
        public static readonly DependencyProperty LabelSizeProperty =
            DependencyProperty.Register(
                "LabelSize", typeof(double), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(12.0, ModelChanged));

        /// <summary>
        /// Chooses the direction of the label text baseline through GetTextDirection.
        /// </summary>
        public static readonly DependencyProperty TextFacingProperty =
            DependencyProperty.Register(
                "TextFacing", typeof(TextFacing), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(TextFacing.NS, ModelChanged));

        public static readonly DependencyProperty LabelOffsetProperty =
            DependencyProperty.Register(
                "LabelOffset", typeof(LabelOffset), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(LabelOffset.Small, ModelChanged));

        /// <summary>
        /// When false, surfaces are skipped and CreateModel also takes the branch that adds an
        /// extra axis grid model.
        /// </summary>
        public static readonly DependencyProperty ShowSurfaceProperty =
            DependencyProperty.Register(
                "ShowSurface", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));

        public static readonly DependencyProperty ShowIsopachProperty =
            DependencyProperty.Register(
                "ShowIsopach", typeof(bool), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(true, ModelChanged));

        public static readonly DependencyProperty LabelColorProperty =
            DependencyProperty.Register(
                "LabelColor", typeof(Color), typeof(SurfacePlotVisual3D), new UIPropertyMetadata(Colors.Black, ModelChanged));

        public double[,] Isopach
        {
            get { return (double[,])GetValue(IsopachProperty); }
            set { SetValue(IsopachProperty, value); }
        }

        public Brush DataBrush
        {
            get { return (Brush)GetValue(DataBrushProperty); }
            set { SetValue(DataBrushProperty, value); }
        }

        public SurfaceFillType SurfaceType
        {
            get { return (SurfaceFillType)GetValue(SurfaceTypeProperty); }
            set { SetValue(SurfaceTypeProperty, value); }
        }

        public List<SurfaceDataSet> Surfaces
        {
            get { return (List<SurfaceDataSet>)GetValue(SurfacesProperty); }
            set { SetValue(SurfacesProperty, value); }
        }


        public ObservableCollection<WellPath> Wells
        {
            get { return (ObservableCollection<WellPath>)GetValue(WellsProperty); }
            set { SetValue(WellsProperty, value); }
        }

        public Color GridMeshColor
        {
            get { return (Color)GetValue(GridMeshColorProperty); }
            set { SetValue(GridMeshColorProperty, value); }
        }

                

        public Color SurfaceMeshColor
        {
            get { return (Color)GetValue(SurfaceMeshColorProperty); }
            set { SetValue(SurfaceMeshColorProperty, value); }
        }

        public Color SurfaceGridlineColor
        {
            get { return (Color)GetValue(SurfaceGridlineColorProperty); }
            set { SetValue(SurfaceGridlineColorProperty, value); }
        }

        public int SurfaceGridTransparency
        {
            get { return (int)GetValue(SurfaceGridTransparencyProperty); }
            set { SetValue(SurfaceGridTransparencyProperty, value); }
        }

        public Axis3DControl XAxis
        {
            get { return (Axis3DControl)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public Axis3DControl YAxis
        {
            get { return (Axis3DControl)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public Axis3DControl ZAxis
        {
            get { return (Axis3DControl)GetValue(ZAxisProperty); }
            set { SetValue(ZAxisProperty, value); }
        }

        /// <summary>
        /// A plain CLR property, so changing it does not rebuild the plot. It offsets only the axis
        /// grid points; surfaces, the isopach and wells are placed without it.
        /// </summary>
        public Point3D Center { get { return _center; } set { _center = value; } }

        public int GridZ
        {
            get { return (int)GetValue(GridZProperty); }
            set { SetValue(GridZProperty, value); }
        }

        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public double WellRadius
        {
            get { return (double)GetValue(WellRadiusProperty); }
            set { SetValue(WellRadiusProperty, value); }
        }

        public double DataBandWidth
        {
            get { return (double)GetValue(DataBandWidthProperty); }
            set { SetValue(DataBandWidthProperty, value); }
        }

        public int Smooth
        {
            get { return (int)GetValue(SmoothProperty); }
            set { SetValue(SmoothProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public bool ShowWells
        {
            get { return (bool)GetValue(ShowWellsProperty); }
            set { SetValue(ShowWellsProperty, value); }
        }

        public bool ShowWellLabels
        {
            get { return (bool)GetValue(ShowWellLabelsProperty); }
            set { SetValue(ShowWellLabelsProperty, value); }
        }
        public bool ShowAxes
        {
            get { return (bool)GetValue(ShowAxesProperty); }
            set { SetValue(ShowAxesProperty, value); }
        }

        public bool ShowSamplePoints
        {
            get { return (bool)GetValue(ShowSamplePointsProperty); }
            set { SetValue(ShowSamplePointsProperty, value); }
        }

        public double LabelSize
        {
            get { return (double)GetValue(LabelSizeProperty); }
            set { SetValue(LabelSizeProperty, value); }
        }

        public Color LabelColor
        {
            get { return (Color)GetValue(LabelColorProperty); }
            set { SetValue(LabelColorProperty, value); }
        }

        public TextFacing TextFacing
        {
            get { return (TextFacing)GetValue(TextFacingProperty); }
            set { SetValue(TextFacingProperty, value); }
        }

        public LabelOffset LabelOffset
        {
            get { return (LabelOffset)GetValue(LabelOffsetProperty); }
            set { SetValue(LabelOffsetProperty, value); }
        }

        public bool ShowSurface
        {
            get { return (bool)GetValue(ShowSurfaceProperty); }
            set { SetValue(ShowSurfaceProperty, value); }
        }

        public bool ShowIsopach
        {
            get { return (bool)GetValue(ShowIsopachProperty); }
            set { SetValue(ShowIsopachProperty, value); }
        }
        /// <summary>
        /// Cell sizes in pixels along each axis. CreateModel overwrites them on each rebuild, so
        /// the constructor values only hold until the first one.
        /// </summary>
        public double IntervalX { get; set; }
        public double IntervalY { get; set; }
        public double IntervalZ { get; set; }

        /// <summary>
        /// The single child whose Content is replaced on each rebuild, so the old model is dropped
        /// in one assignment.
        /// </summary>
        private readonly ModelVisual3D _visualChild;

        private Point3D _center = new Point3D(0, 0, 0);

        public SurfacePlotVisual3D()
        {
            IntervalX = 1;
            IntervalY = 1;
            IntervalZ = 0.25;

            _visualChild = new ModelVisual3D();
            Children.Add(_visualChild);
        }

        /// <summary>
        /// The shared change callback for every registered property; each change rebuilds the whole
        /// model, so setting several properties in a row rebuilds once for each of them.
        /// </summary>
        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SurfacePlotVisual3D)d).UpdateModel();
        }

        private void UpdateModel()
        {
            _visualChild.Content = CreateModel();
        }

        private Model3D CreateModel()
        {
            // With any axis missing, the content becomes null, which clears the plot.
            if (XAxis == null || YAxis == null || ZAxis == null)
            {
                return null;
            }
            Model3DGroup plotModel = new Model3DGroup();
            double xscale = XAxis.Scale;
            double yscale = YAxis.Scale;
            double zscale = ZAxis.Scale;

            // These start inverted. If no data value is found they stay that way, the later maxVal
            // > minVal checks fail, and every normalized value becomes 0.
            double minVal = double.MaxValue;
            double maxVal = double.MinValue;

            // Taken when surfaces are hidden, or when there is neither surface data nor an
            // isopach.
            if (!ShowSurface || ((Surfaces == null || Surfaces.Count == 0) && Isopach == null))
            {
                MeshBuilder axesMeshBuilder = new MeshBuilder();

                IntervalX = XAxis.Length / 100.0;
                IntervalY = YAxis.Length / 100.0;
                IntervalZ = ZAxis.Length / GridZ;

                AddAxesGrid(axesMeshBuilder, 100, 100, GridZ);

                Material axesMesh = new DiffuseMaterial(new SolidColorBrush(GridMeshColor));
                GeometryModel3D axesModel = new GeometryModel3D(axesMeshBuilder.ToMesh(), axesMesh);

                plotModel.Children.Add(axesModel);
            }

            // Gathers the range over the isopach cells that are not NaN.
            if (Isopach != null)
            {
                var rows = Isopach.GetUpperBound(0) + 1;
                var cols = Isopach.GetUpperBound(1) + 1;
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                        if (!double.IsNaN(Isopach[i, j]))
                        {
                            maxVal = Math.Max(maxVal, Isopach[i, j]);
                            minVal = Math.Min(minVal, Isopach[i, j]);
                        }
            }

            // Well data values (W) widen the same range, so a given value gets one colour in both
            // the isopach and the well tubes.
            if (Wells != null)
            {
                foreach (WellPath aPath in Wells)
                {
                    if (aPath.ActiveData != null)
                    {
                        List<double> dataValues = aPath.ActiveData.Where(p => !double.IsNaN(p.W)).Select(p => p.W).ToList();
                        if (dataValues.Count > 0)
                        {
                            maxVal = Math.Max(maxVal, dataValues.Max());
                            minVal = Math.Min(minVal, dataValues.Min());
                        }
                    }
                }
            }

            // The grid size comes from the first surface if there is one, else from the isopach,
            // else it is 1x1. For example, Points of 50x80 give rowCount 50 and columnCount 80.
            int rowCount = 1;
            int columnCount = 1;

            if (Surfaces != null && Surfaces.Count > 0)
            {
                rowCount = Surfaces.First().Points.GetUpperBound(0) + 1;
                columnCount = Surfaces.First().Points.GetUpperBound(1) + 1;
            }
            else if (Isopach != null)
            {
                rowCount = Isopach.GetUpperBound(0) + 1;
                columnCount = Isopach.GetUpperBound(1) + 1;
            }

            // Cell size is axis length over cell count; with XAxis.Length 400 and 80 columns,
            // IntervalX is 5.
            IntervalX = XAxis.Length / columnCount;
            IntervalY = YAxis.Length / rowCount;
            IntervalZ = ZAxis.Length / GridZ;

            // The axis grid is added on every rebuild that reaches this point, whatever the data.
            GeometryModel3D gridModel = GetAxesGrid(columnCount, rowCount);
            plotModel.Children.Add(gridModel);

            if (ShowSurface && Surfaces != null)
            {
                // Iterating a ToList copy keeps the loop off the live list.
                foreach (SurfaceDataSet data in Surfaces.ToList())
                {
                    // Each point sits at its cell centre. With IntervalX 5, column 0 maps to x =
                    // 2.5 and column 79 to x = 397.5. Z comes from the data converted to pixels.
                    Point3D[,] points = new Point3D[rowCount, columnCount];
                    for (int i = 0; i < rowCount; i++)
                        for (int j = 0; j < columnCount; j++)
                            points[i, j] = new Point3D(IntervalX * (j + 0.5), IntervalY * (i + 0.5), ZAxis.ToPixels(data.Points[i, j].Z));

                    switch (SurfaceType)
                    {
                        case SurfaceFillType.Mesh:
                            GeometryModel3D surface = GetSurfaceMesh(points, SurfaceMeshColor);
                            plotModel.Children.Add(surface);
                            break;

                        case SurfaceFillType.Surface:
                            GeometryModel3D grid = GetSurfaceMesh(points, SurfaceGridlineColor);
                            plotModel.Children.Add(grid);
                            GeometryModel3D surface2 = GetSurfaceGeometry(points, SurfaceMeshColor);
                            plotModel.Children.Add(surface2);
                            break;
                    }
                }
            }

            if (ShowIsopach && Isopach != null)
            {
                // Both texture coordinates carry the normalized value. For example, with a range
                // of 10..30, a cell of 15 maps to 0.25.
                Point[,] isopachData = new Point[rowCount, columnCount];
                for (int i = 0; i < rowCount; i++)
                    for (int j = 0; j < columnCount; j++)
                    {
                        // NaN cells keep 0 and take the colour at the low end of the brush, and so
                        // does every cell when all values are equal.
                        double value = 0;
                        if (!Double.IsNaN(Isopach[i, j]) && maxVal > minVal)
                        {
                            value = (Isopach[i, j] - minVal) / (maxVal - minVal);
                        }
                        isopachData[i, j] = new Point(value, value);
                    }

                // A flat sheet at the pixel height of ZAxis.Start, using the same cell centres as
                // the surfaces.
                Point3D[,] points2 = new Point3D[rowCount, columnCount];
                for (int i = 0; i < rowCount; i++)
                    for (int j = 0; j < columnCount; j++)
                        points2[i, j] = new Point3D(IntervalX * (j + 0.5), IntervalY * (i + 0.5), ZAxis.ToPixels(ZAxis.Start));

                MeshBuilder b = new MeshBuilder();
                b.AddRectangularMesh(points2, isopachData, false, false);
                var isopachModel = new GeometryModel3D(b.ToMesh(), MaterialHelper.CreateMaterial(DataBrush));
                // Using the same material on the back face keeps the sheet visible from below.
                isopachModel.BackMaterial = isopachModel.Material;

                plotModel.Children.Add(isopachModel);
            }

            if (ShowWells && Wells != null && Wells.Count > 0)
            {
                AddWellPath(plotModel, Wells.ToList(), minVal, maxVal);
            }

            return plotModel;
        }

        /// <summary>
        /// Wraps the grid tubes in one model with a GridMeshColor diffuse material.
        /// </summary>
        private GeometryModel3D GetAxesGrid(int columns, int rows)
        {
            MeshBuilder axesMeshBuilder = new MeshBuilder();
            AddAxesGrid(axesMeshBuilder, columns, rows, GridZ);

            Material axesMesh = new DiffuseMaterial(new SolidColorBrush(GridMeshColor));
            return new GeometryModel3D(axesMeshBuilder.ToMesh(), axesMesh);
        }

        /// <summary>
        /// Builds one bent tube for each long tick on each axis, across three planes at Center: the
        /// floor at Center.Z, the x-z wall at Center.Y and the y-z wall at Center.X. An x tick runs
        /// across the floor and then up the x-z wall. A y tick runs across the floor and then up
        /// the y-z wall. A z tick runs along the x-z wall and then along the y-z wall.
        /// </summary>
        private void AddAxesGrid(MeshBuilder axesMeshBuilder, int columns, int rows, int levels)
        {
            if (axesMeshBuilder == null)
                return;

            if (XAxis == null || YAxis == null || ZAxis == null)
                return;

            IEnumerable<AxisTick> xmajor = XAxis.Ticks();
            IEnumerable<AxisTick> ymajor = YAxis.Ticks();
            // Copied to a list so that a closing tick can be appended.
            List<AxisTick> zmajor = ZAxis.Ticks()?.ToList();

            if (zmajor == null || zmajor.Count() == 0)
                return;

            // Makes the z ticks end with a long tick at Stop, so the wall lines reach the top. For
            // Start 0 and Stop 100 with a last tick at 80, a long tick at 100 is added. A short
            // last tick at 100 also gets a long one appended. The else branch does the same for a
            // descending axis.
            if (ZAxis.Start < ZAxis.Stop)
            {
                if ((double)zmajor.Last().Value < ZAxis.Stop || !zmajor.Last().IsLong)
                    zmajor.Add(new AxisTick(ZAxis.Stop, true));
            }
            else
            {
                if ((double)zmajor.Last().Value > ZAxis.Stop || !zmajor.Last().IsLong)
                {
                    zmajor.Add(new AxisTick(ZAxis.Stop, true));
                }
            }
            //grid
            foreach (AxisTick t in xmajor)
            {
                if (t.IsLong)
                {
                    double x = XAxis.ToPixels(t.Value);
                    List<Point3D> linePoints = new List<Point3D>();
                    // Walking the y ticks in reverse ends the floor run at the first y tick, just
                    // before the wall run that starts at Center.Y.
                    foreach (AxisTick u in ymajor.Reverse())
                    {
                        if (u.IsLong)
                            linePoints.Add(new Point3D(_center.X + x, _center.Y + YAxis.ToPixels(u.Value), _center.Z));
                    }
                    foreach (AxisTick z in zmajor)
                    {
                        if(z.IsLong)
                            linePoints.Add(new Point3D(_center.X + x, _center.Y, _center.Z + ZAxis.ToPixels(z.Value)));
                    }

                    // A tube with 9 divisions around it, not closed, with no end caps.
                    axesMeshBuilder.AddTube(linePoints, LineThickness, 9, false, false, false);
                }

            }

            foreach (AxisTick t in ymajor)
            {
                if (t.IsLong)
                {
                    double y = YAxis.ToPixels(t.Value);
                    List<Point3D> linePoints = new List<Point3D>();
                    foreach (AxisTick u in xmajor.Reverse())
                    {
                        if (u.IsLong)
                            linePoints.Add(new Point3D(_center.X + XAxis.ToPixels(u.Value), _center.Y + y, _center.Z));
                    }
                    foreach (AxisTick z in zmajor)
                    {
                        if(z.IsLong)
                            linePoints.Add(new Point3D(_center.X, _center.Y + y, _center.Z + ZAxis.ToPixels(z.Value)));
                    }
                    axesMeshBuilder.AddTube(linePoints, LineThickness, 9, false, false, false);
                }
            }

            // Horizontal rings at each long z tick; the last one is the tick at Stop that was
            // added above.
            foreach (AxisTick t in zmajor)
            {
                if (t.IsLong)
                {
                    double z = ZAxis.ToPixels(t.Value);
                    List<Point3D> linePoints = new List<Point3D>();
                    foreach (AxisTick u in xmajor.Reverse())
                    {
                        if (u.IsLong)
                            linePoints.Add(new Point3D(_center.X + XAxis.ToPixels(u.Value), _center.Y, _center.Z + z));
                    }
                    foreach (AxisTick u in ymajor)
                    {
                        if (u.IsLong)
                            linePoints.Add(new Point3D(_center.X, _center.Y + YAxis.ToPixels(u.Value), _center.Z + z));
                    }
                    axesMeshBuilder.AddTube(linePoints, LineThickness, 9, false, false, false);
                }
            }
        }

        /// <summary>
        /// Gridline tubes draped over the surface, in the given colour.
        /// </summary>
        private GeometryModel3D GetSurfaceMesh(Point3D[,] points, Color color)
        {
            MeshBuilder grid = GetMeshGrid(points);

            Material material = new DiffuseMaterial(new SolidColorBrush(color));
            return new GeometryModel3D(grid.ToMesh(), material);
        }

        /// <summary>
        /// Turns each long tick into a fractional grid index by undoing the half-cell centring:
        /// (pixels(tick) - pixels(Start)) / Interval - 0.5. With IntervalX 5 and a tick 50 pixels
        /// from the start, xi is 9.5, which lies midway between columns 9 and 10. Arguments go to
        /// BilinearInterpolation as (row, column), that is (yi, xi).
        /// </summary>
        private MeshBuilder GetMeshGrid(Point3D[,] points)
        {
            MeshBuilder mb = new MeshBuilder();

            foreach (AxisTick t in XAxis.Ticks())
            {
                if (t.IsLong)
                {
                    double xi = (XAxis.ToPixels(t.Value) - XAxis.ToPixels(XAxis.Start)) / IntervalX - 0.5;
                    List<Point3D> linePoints = new List<Point3D>();
                    foreach (AxisTick u in YAxis.Ticks())
                    {
                        if (u.IsLong)
                        {
                            double yi = (YAxis.ToPixels(u.Value) - YAxis.ToPixels(YAxis.Start)) / IntervalY - 0.5;

                            linePoints.Add(BilinearInterpolation(points, yi, xi));
                        }
                    }

                    mb.AddTube(linePoints, LineThickness, 9, false, false, false);
                }
            }

            foreach (AxisTick t in YAxis.Ticks())
            {
                if (t.IsLong)
                {
                    double yi = (YAxis.ToPixels(t.Value) - YAxis.ToPixels(YAxis.Start)) / IntervalY - 0.5;
                    List<Point3D> linePoints = new List<Point3D>();
                    foreach (AxisTick u in XAxis.Ticks())
                    {
                        if (u.IsLong)
                        {
                            double xi = (XAxis.ToPixels(u.Value) - XAxis.ToPixels(XAxis.Start)) / IntervalX - 0.5;

                            linePoints.Add(BilinearInterpolation(points, yi, xi));
                        }
                    }

                    mb.AddTube(linePoints, LineThickness, 9, false, false, false);
                }
            }
            return mb;
        }

        /// <summary>
        /// The filled surface, whose opacity comes from SurfaceGridTransparency. The shared back
        /// material keeps it visible from underneath.
        /// </summary>
        private GeometryModel3D GetSurfaceGeometry(Point3D[,] points, Color color)
        {
            MeshBuilder b = new MeshBuilder();
            b.AddRectangularMesh(points, null, false, false);
            GeometryModel3D surfaceModel = new GeometryModel3D(b.ToMesh(), HelixToolkit.Wpf.MaterialHelper.CreateMaterial(color, 1-SurfaceGridTransparency/100.0));
            surfaceModel.BackMaterial = surfaceModel.Material;
            return surfaceModel;
        }

        /// <summary>
        /// For each well this adds a path tube, a data tube coloured through DataBrush, an optional
        /// name label and optional sample spheres. Points outside any axis range are dropped, and
        /// the points that remain are joined directly.
        /// </summary>
        private void AddWellPath(Model3DGroup plotModel, List<WellPath> wells, double minColorValue, double maxColorValue)
        {
            if (wells == null)
                return;

            if (XAxis == null || YAxis == null || ZAxis == null)
                return;

            Material dataMesh = HelixToolkit.Wpf.MaterialHelper.CreateMaterial(DataBrush);

            SolidColorBrush labelBrush = new SolidColorBrush(LabelColor);
            labelBrush.Freeze();
            foreach (WellPath aWell in wells)
            {
                MeshBuilder mb = new MeshBuilder();
                List<Point3D> linePoints = new List<Point3D>();
                foreach (Point3D p in aWell.Points)
                {
                    if (XAxis.IsIn(p.X) && YAxis.IsIn(p.Y) && ZAxis.IsIn(p.Z))
                        linePoints.Add(new Point3D(XAxis.ToPixels(p.X), YAxis.ToPixels(p.Y), ZAxis.ToPixels(p.Z)));
                }
                // With no points inside the axes the mesh stays empty, but the model is still
                // added.
                if(linePoints.Count > 0)
                    mb.AddTube(linePoints, WellRadius, 9, false, false, false);

                // If any well, not only this one, has data, every path tube turns gray so the
                // coloured data tubes stand out; otherwise each well keeps its own WellColor.
                var wellMesh = new DiffuseMaterial(new SolidColorBrush(wells.Any(w => w.ActiveData != null && w.ActiveData.Count > 0) ? Colors.Gray : aWell.WellColor));

                var wellModel = new GeometryModel3D(mb.ToMesh(), wellMesh);
                plotModel.Children.Add(wellModel);

                if (aWell.ActiveData != null && aWell.ActiveData.Count > 0)
                {

                    MeshBuilder mb2 = new MeshBuilder();
                    List<Point3D> dataPoints = new List<Point3D>();
                    List<double> windowData = new List<double>();
                    List<double> dataScales = new List<double>();
                    List<double> weights = new List<double>();
                    // When Smooth > 0, the value is the mean of the last Smooth non-NaN values
                    // inside the axes; for Smooth 3, the values 1, 2, 3, 4 give 1, 1.5, 2, 3. NaN
                    // values skip the window and keep their raw value.
                    foreach (var v in aWell.ActiveData)
                    {
                        if (XAxis.IsIn(v.X) && YAxis.IsIn(v.Y) && ZAxis.IsIn(v.Z))
                        {
                            double value = v.W;
                            if (Smooth > 0 && !double.IsNaN(v.W))
                            {
                                weights.Add(v.W);

                                if (weights.Count > Smooth)
                                    weights.RemoveAt(0);

                                value = weights.Average();
                            }
                            dataPoints.Add(new Point3D(XAxis.ToPixels(v.X), YAxis.ToPixels(v.Y), ZAxis.ToPixels(v.Z)));
                            // The normalized value becomes the texture coordinate for DataBrush,
                            // using the range shared with the isopach.
                            dataScales.Add(maxColorValue > minColorValue ? (value - minColorValue) / (maxColorValue - minColorValue) : 0);
                            windowData.Add(WellRadius + 1);
                        }
                    }

                    if (dataPoints.Count > 0)
                    {
                        // This overload takes per-point texture values and diameters. The constant
                        // WellRadius + 1 diameter makes the data tube wrap the path tube.
                        mb2.AddTube(dataPoints, dataScales.ToArray(), windowData.ToArray(), 9, false, false, false);

                        var dataModel = new GeometryModel3D(mb2.ToMesh(), dataMesh);
                        plotModel.Children.Add(dataModel);
                    }
                }
                if (ShowWellLabels)
                {
                    // Label offset multipliers: None 0, Small 1, Large 3. Any other value keeps 1.
                    double offsetScale = 1;
                    switch (LabelOffset)
                    {
                        case LabelOffset.Small:
                            offsetScale = 1;
                            break;
                        case LabelOffset.Large:
                            offsetScale = 3;
                            break;
                        case LabelOffset.None:
                            offsetScale = 0;
                            break;
                    }
                    // A label is drawn only when the last path point lies inside all three axes.
                    // It is placed at that point, shifted back by LabelSize × offsetScale on every
                    // axis, with +Z as its up direction.
                    if (XAxis.IsIn(aWell.Points.Last().X))
                    {
                        if (YAxis.IsIn(aWell.Points.Last().Y))
                        {
                            if (ZAxis.IsIn(aWell.Points.Last().Z))
                            {
                                var label = TextCreator.CreateTextLabelModel3D(aWell.Name, labelBrush, true, LabelSize, new Point3D(
                                   XAxis.ToPixels(aWell.Points.Last().X) - LabelSize * offsetScale,
                                    YAxis.ToPixels(aWell.Points.Last().Y) - LabelSize * offsetScale,
                                    ZAxis.ToPixels(aWell.Points.Last().Z) - LabelSize * offsetScale),
                                    GetTextDirection(TextFacing), new Vector3D(0, 0, 1));

                                plotModel.Children.Add(label);
                            }
                        }
                    }
                }


                // Red spheres of radius WellRadius + 2 with 32x32 divisions, one at each symbol
                // inside the axes.
                if (aWell.Symbols != null && aWell.Symbols.Count > 0 && ShowSamplePoints)
                {
                    MeshBuilder mb3 = new MeshBuilder();

                    foreach (var p in aWell.Symbols)
                    {
                        if (XAxis.IsIn(p.X) && YAxis.IsIn(p.Y) && ZAxis.IsIn(p.Z))
                            mb3.AddSphere(new Point3D(XAxis.ToPixels(p.X), YAxis.ToPixels(p.Y), ZAxis.ToPixels(p.Z)), WellRadius + 2, 32, 32);
                    }

                    var spheresMesh = new DiffuseMaterial(Brushes.Red);
                    var spheresModel = new GeometryModel3D(mb3.ToMesh(), spheresMesh);
                    plotModel.Children.Add(spheresModel);
                }
            }
        }

        /// <summary>
        /// Blends the four grid points around the fractional row i and column j. Indices at or near
        /// the upper edge fall back to the cell based at imax-2, and the weight can then exceed 1,
        /// which extrapolates. For example, with 50 rows, i = 48.3 gives i1 = 47 and di = 1.3. The
        /// grid needs at least three rows and three columns, or the fallback index goes negative.
        /// </summary>
        private static Point3D BilinearInterpolation(Point3D[,] p, double i, double j)
        {
            var imax = p.GetUpperBound(0);
            var jmax = p.GetUpperBound(1);
            var i1 = (int)i;
            var j1 = (int)j;
            if (i1 + 1 >= imax)
                i1 = imax - 2;
            if (j1 + 1 >= jmax)
                j1 = jmax - 2;
            // The cast truncates toward zero, so i = -0.5 already gave i1 = 0. Clamping i here
            // gives di = 0, which pins the result to the first row.
            if (i < 0)
                i = 0;
            if (j < 0)
                j = 0;
            var di = i - i1;
            var dj = j - j1;
            var p00 = p[i1, j1].ToVector3D();
            var p01 = p[i1, j1 + 1].ToVector3D();
            var p10 = p[i1 + 1, j1].ToVector3D();
            var p11 = p[i1 + 1, j1 + 1].ToVector3D();
            var u0 = p00 * (1 - di) + p10 * di;
            var u1 = p01 * (1 - di) + p11 * di;
            return (u0 * (1 - dj) + u1 * dj).ToPoint3D();
        }

        /// <summary>
        /// Returns the point at distance dist from start toward end, capped at end. If start equals
        /// end, the division is 0/0.
        /// </summary>
        private static Point3D LinearVectorInterpolation(Point3D start, Point3D end, double dist)
        {
            Vector3D iniPoint = start.ToVector3D();
            Vector3D dir = end.ToVector3D() - iniPoint;
            double realDist = Math.Min(dir.Length, dist);
            return (iniPoint + (realDist / dir.Length * dir)).ToPoint3D();
        }

        /// <summary>
        /// Maps a facing to the label text baseline direction; any value not listed gets the NS
        /// direction (1, 0, 0).
        /// </summary>
        private static Vector3D GetTextDirection(TextFacing facing)
        {
            switch (facing)
            {
                case TextFacing.WE:
                    return new Vector3D(0, 1, 0);

                case TextFacing.NS:
                    return new Vector3D(1, 0, 0);
                case TextFacing.NWSE:
                    return new Vector3D(1, 1, 0);
                case TextFacing.NESW:
                    return new Vector3D(-1, 1, 0);
            }

            return new Vector3D(1, 0, 0);
        }
    }
}
