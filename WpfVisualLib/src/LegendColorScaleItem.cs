/*
 * One stop of a color scale: a position value and the color at that position. Clone returns a new
 * item with the same value and color.
 */
using System.Windows.Media;

namespace WpfVisualLib
{
    public class LegendColorScaleItem
    {
        public double Value { get; set; }
        public Color Color { get; set; }

        public LegendColorScaleItem() { }

        public LegendColorScaleItem(double val, Color color)
        {
            Value = val;
            Color = color;
        }

        public LegendColorScaleItem Clone()
        {
            return new LegendColorScaleItem(Value, Color);
        }
    }
}
