/*
 * Declares enumerations for axes, surface fill styles, grid planes, label offset sizes and text
 * facing directions, with no explicit member values.
 */
namespace WpfVisualLib
{
    public enum AxisType
    {
        X,
        Y,
        Z
    }

    public enum SurfaceFillType
    {
        Mesh,
        Surface
    }

    public enum GridType
    {
        XY,
        XZ,
        YZ
    }

    public enum LabelOffset
    {
        Small,
        Large,
        None
    }

    public enum TextFacing
    {
        NS,
        WE,
        NESW,
        NWSE
    }
}
