// Stand-in for HelixToolkit.Wpf (not served by the package registry here): the members that
// WpfVisualLib calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Collects triangles (positions, texture coordinates and indices) and hands them out as one
    /// mesh. Triangles turn counter-clockwise seen from outside; WPF works out the normals.
    /// </summary>
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly PointCollection textureCoordinates = new PointCollection();
        private readonly Int32Collection triangleIndices = new Int32Collection();

        /// <summary>
        /// A tube of the same diameter along the path; texture U runs from 0 to 1 along it.
        /// </summary>
        public void AddTube(IList<Point3D> path, double diameter, int thetaDiv, bool isTubeClosed, bool frontCap = false, bool backCap = false)
        {
            var values = new double[path.Count];
            var diameters = new double[path.Count];
            for (int i = 0; i < path.Count; i++)
            {
                values[i] = path.Count > 1 ? (double)i / (path.Count - 1) : 0;
                diameters[i] = diameter;
            }
            AddTube(path, values, diameters, thetaDiv, isTubeClosed, frontCap, backCap);
        }

        /// <summary>
        /// A tube along the path with one texture value (U) and one diameter for each path point.
        /// A closed tube joins its last ring to its first; caps close the ends with a disc.
        /// </summary>
        public void AddTube(IList<Point3D> path, double[] values, double[] diameters, int thetaDiv, bool isTubeClosed, bool frontCap = false, bool backCap = false)
        {
            int n = path.Count;
            if (n < 2 || thetaDiv < 3)
                return;

            int first = positions.Count;
            Vector3D normal = new Vector3D();
            for (int i = 0; i < n; i++)
            {
                Vector3D tangent = Tangent(path, i, isTubeClosed);
                normal = i == 0 ? AnyPerpendicular(tangent) : normal - Vector3D.DotProduct(normal, tangent) * tangent;
                if (normal.LengthSquared < 1e-12)
                    normal = AnyPerpendicular(tangent);
                normal.Normalize();
                Vector3D binormal = Vector3D.CrossProduct(tangent, normal);
                double radius = diameters[i] / 2;
                for (int t = 0; t < thetaDiv; t++)
                {
                    double theta = 2 * Math.PI * t / thetaDiv;
                    positions.Add(path[i] + radius * (Math.Cos(theta) * normal + Math.Sin(theta) * binormal));
                    textureCoordinates.Add(new Point(values[i], (double)t / thetaDiv));
                }
            }

            int rings = isTubeClosed ? n : n - 1;
            for (int i = 0; i < rings; i++)
            {
                int a = first + i * thetaDiv;
                int b = first + ((i + 1) % n) * thetaDiv;
                for (int t = 0; t < thetaDiv; t++)
                {
                    int t1 = (t + 1) % thetaDiv;
                    AddQuad(a + t, a + t1, b + t1, b + t);
                }
            }

            if (frontCap && !isTubeClosed)
                AddCap(path[0], values[0], first, thetaDiv, true);
            if (backCap && !isTubeClosed)
                AddCap(path[n - 1], values[n - 1], first + (n - 1) * thetaDiv, thetaDiv, false);
        }

        /// <summary>
        /// A surface through a grid of points, row by row. Without texture coordinates they run from
        /// 0 to 1 across the grid. closed0 joins the last row to the first, closed1 the last column.
        /// </summary>
        public void AddRectangularMesh(Point3D[,] points, Point[,] texCoords = null, bool closed0 = false, bool closed1 = false)
        {
            int rows = points.GetLength(0);
            int columns = points.GetLength(1);
            int first = positions.Count;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                {
                    positions.Add(points[i, j]);
                    textureCoordinates.Add(texCoords != null ? texCoords[i, j]
                        : new Point(columns > 1 ? (double)j / (columns - 1) : 0, rows > 1 ? (double)i / (rows - 1) : 0));
                }

            int rowCells = closed0 ? rows : rows - 1;
            int columnCells = closed1 ? columns : columns - 1;
            for (int i = 0; i < rowCells; i++)
                for (int j = 0; j < columnCells; j++)
                {
                    int i1 = (i + 1) % rows;
                    int j1 = (j + 1) % columns;
                    AddQuad(first + i * columns + j, first + i * columns + j1, first + i1 * columns + j1, first + i1 * columns + j);
                }
        }

        /// <summary>
        /// A sphere of thetaDiv meridians and phiDiv parallels.
        /// </summary>
        public void AddSphere(Point3D center, double radius, int thetaDiv = 20, int phiDiv = 10)
        {
            int first = positions.Count;
            for (int p = 0; p <= phiDiv; p++)
            {
                double phi = Math.PI * p / phiDiv;
                for (int t = 0; t <= thetaDiv; t++)
                {
                    double theta = 2 * Math.PI * t / thetaDiv;
                    positions.Add(center + radius * new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi)));
                    textureCoordinates.Add(new Point((double)t / thetaDiv, (double)p / phiDiv));
                }
            }
            for (int p = 0; p < phiDiv; p++)
                for (int t = 0; t < thetaDiv; t++)
                {
                    int a = first + p * (thetaDiv + 1) + t;
                    int b = a + thetaDiv + 1;
                    AddQuad(a, b, b + 1, a + 1);
                }
        }

        public MeshGeometry3D ToMesh()
        {
            return new MeshGeometry3D
            {
                Positions = positions.Clone(),
                TextureCoordinates = textureCoordinates.Clone(),
                TriangleIndices = triangleIndices.Clone()
            };
        }

        private void AddQuad(int a, int b, int c, int d)
        {
            triangleIndices.Add(a);
            triangleIndices.Add(b);
            triangleIndices.Add(c);
            triangleIndices.Add(a);
            triangleIndices.Add(c);
            triangleIndices.Add(d);
        }

        /// <summary>
        /// A fan from the path's end point to its ring; the front faces backwards along the path.
        /// </summary>
        private void AddCap(Point3D center, double value, int ring, int thetaDiv, bool front)
        {
            int middle = positions.Count;
            positions.Add(center);
            textureCoordinates.Add(new Point(value, 0.5));
            for (int t = 0; t < thetaDiv; t++)
            {
                int t1 = (t + 1) % thetaDiv;
                triangleIndices.Add(middle);
                triangleIndices.Add(ring + (front ? t1 : t));
                triangleIndices.Add(ring + (front ? t : t1));
            }
        }

        /// <summary>
        /// The unit direction of the path at point i, halfway between its two segments.
        /// </summary>
        private static Vector3D Tangent(IList<Point3D> path, int i, bool closed)
        {
            int n = path.Count;
            Vector3D before = i > 0 ? path[i] - path[i - 1] : closed ? path[0] - path[n - 1] : new Vector3D();
            Vector3D after = i < n - 1 ? path[i + 1] - path[i] : closed ? path[0] - path[n - 1] : new Vector3D();
            if (before.LengthSquared > 0) before.Normalize();
            if (after.LengthSquared > 0) after.Normalize();
            Vector3D tangent = before + after;
            if (tangent.LengthSquared < 1e-12)
                tangent = after.LengthSquared > 0 ? after : before.LengthSquared > 0 ? before : new Vector3D(0, 0, 1);
            tangent.Normalize();
            return tangent;
        }

        private static Vector3D AnyPerpendicular(Vector3D direction)
        {
            Vector3D other = Math.Abs(direction.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0);
            Vector3D result = Vector3D.CrossProduct(direction, other);
            result.Normalize();
            return result;
        }
    }
}
