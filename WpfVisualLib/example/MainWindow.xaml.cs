/*
 * Fills the XAML's scatter, surfacePlot and explorer controls with generated data. The single well
 * is kept in a field so the properties dialog can edit it. Afterwards the plot gets a new Wells
 * collection holding the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using WpfVisualLib;

namespace WpfVisualLibExample
{
    /// <summary>
    /// One window with each control of WpfVisualLib on data of its own.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The well shown in surfacePlot. It is replaced by whatever the properties dialog returns
        /// when the dialog is accepted.
        /// </summary>
        private WellPath well;

        public MainWindow()
        {
            InitializeComponent();

            // A 3D scatter of a few points.
            var scatterModel = new Scatter3DControl(500, 500, 500, "East", "North", "Depth", 10);
            var points = new MeshBuilder();
            // Seed 1 gives the same twenty points on every run, with each coordinate from 0 to 499
            // to fit the 500-unit axes.
            var random = new Random(1);
            for (int i = 0; i < 20; i++)
                points.AddSphere(new Point3D(random.Next(500), random.Next(500), random.Next(500)), 8, 12, 8);
            scatterModel.DataView = new GeometryModel3D(points.ToMesh(), MaterialHelper.CreateMaterial(Colors.SteelBlue, 1));
            scatter.Model = scatterModel;

            // A small surface and one well inside three axes.
            var box = new Rect3D(0, 0, 0, 100, 100, 60);
            surfacePlot.XAxis = new Axis3DControl(box, AxisType.X, "East", 0, 1000);
            surfacePlot.YAxis = new Axis3DControl(box, AxisType.Y, "North", 0, 1000);
            surfacePlot.ZAxis = new Axis3DControl(box, AxisType.Z, "Elevation", -1500, 0);
            // A 10 by 10 grid: row i, column j sits at x = j*100+50 and y = i*100+50, so from 50
            // to 950 inside the 0–1000 axes. The sine-cosine product lies in -1..1, which keeps
            // elevation between -1150 and -850 within the -1500..0 range. For example, i = j = 0
            // gives (50, 50, -1000).
            var surface = new Point3D[10, 10];
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    surface[i, j] = new Point3D(j * 100 + 50, i * 100 + 50, -1000 + 150 * Math.Sin(i / 3.0) * Math.Cos(j / 3.0));
            surfacePlot.Surfaces = new List<SurfaceDataSet> { new SurfaceDataSet { Name = "Top reservoir", Points = surface } };
            well = new WellPath
            {
                Name = "Well A",
                WellColor = Colors.DarkRed,
                Points = new List<Point3D> { new Point3D(300, 300, 0), new Point3D(320, 310, -500), new Point3D(400, 380, -1000), new Point3D(520, 450, -1400) }
            };
            surfacePlot.Wells = new ObservableCollection<WellPath> { well };

            // A tree of wells and surfaces, grouped by their type.
            var root = new TreeViewRootViewModel("Field");
            root.AppendChild(new TreeViewNodeViewModel("Well A", "Wells"));
            root.AppendChild(new TreeViewNodeViewModel("Well B", "Wells"));
            root.AppendChild(new TreeViewNodeViewModel("Top reservoir", "Surfaces"));
            root.Grouped = true;
            explorer.Root = root;
        }

        private void WellProperties_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PropertiesDlg(well, "Well properties") { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                well = (WellPath)dialog.Properties;
                // A new collection replaces the Wells value rather than changing an item of the
                // old one.
                surfacePlot.Wells = new ObservableCollection<WellPath> { well };
            }
        }
    }
}
