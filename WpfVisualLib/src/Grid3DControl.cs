/*
 * Describes a rectangular grid plane in 3D space by its center, its normal, two side lengths and
 * the spacing of major and minor lines. Each setter stores the value and then calls
 * OnPropertyChanged with the property's name. The parameterless constructor leaves the field
 * defaults: a 300 by 300 plane at the origin, facing +Z, with spacings 50 and 10. The other
 * constructor fits the plane to one face of a box chosen by GridType.
 */
using System.Windows.Media.Media3D;

namespace WpfVisualLib
{
    public class Grid3DControl : WpfVisualLibViewModelBase
    {
        public Point3D Center
        {
            get { return center; }
            set
            {
                center = value;
                this.OnPropertyChanged("Center");
            }
        }

        public Vector3D Normal
        {
            get { return normal; }
            set
            {
                normal = value;
                this.OnPropertyChanged("Normal");
            }
        }

        public double Length
        {
            get { return length; }
            set
            {
                length = value;
                this.OnPropertyChanged("Length");
            }
        }

        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                this.OnPropertyChanged("Width");
            }
        }

        public double GridMajor
        {
            get { return gridMajor; }
            set
            {
                gridMajor = value;
                this.OnPropertyChanged("GridMajor");
            }
        }

        public double GridMinor
        {
            get { return gridMinor; }
            set
            {
                gridMinor = value;
                this.OnPropertyChanged("GridMinor");
            }
        }

        private Point3D center = new Point3D(0.0, 0.0, 0.0);
        private Vector3D normal = new Vector3D(0, 0, 1.0);
        private double length = 300.0;
        private double width = 300.0;
        private double gridMajor = 50.0;
        private double gridMinor = 10.0;

        public Grid3DControl()
        {
        }

        /// <summary>
        /// Centers the plane on the chosen face of rect, with the third coordinate fixed at 0
        /// rather than taken from rect. For example, a rect at the origin of size 500×400×300 with
        /// XY gives center (250, 200, 0), Length 500 and Width 400.
        /// </summary>
        public Grid3DControl(Rect3D rect, GridType type, double major, double minor)
        {
            GridMajor = major;
            GridMinor = minor;

            // A GridType other than these three matches no case, so center, normal, length and
            // width keep their field defaults.
            switch (type)
            {
                case GridType.XY:
                    Center = new Point3D(rect.X + rect.SizeX / 2.0, rect.Y + rect.SizeY / 2.0, 0.0);
                    Normal = new Vector3D(0.0, 0.0, 1.0);
                    Length = rect.SizeX;
                    Width = rect.SizeY;
                    break;

                case GridType.XZ:
                    Center = new Point3D(rect.X + rect.SizeX / 2.0, 0.0, rect.Z + rect.SizeZ / 2.0);
                    Normal = new Vector3D(0.0, 1.0, 0.0);
                    Length = rect.SizeX;
                    Width = rect.SizeZ;
                    break;

                // Here Length follows Z and Width follows Y, while in the other two cases Length
                // follows X.
                case GridType.YZ:
                    Center = new Point3D(0.0, rect.Y + rect.SizeY / 2.0, rect.Z + rect.SizeZ / 2.0);
                    Normal = new Vector3D(1.0, 0.0, 0.0);
                    Length = rect.SizeZ;
                    Width = rect.SizeY;
                    break;
            }
        }
    }
}
