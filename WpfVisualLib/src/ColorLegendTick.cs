using System;

namespace WpfVisualLib
{
    /// <summary>
	/// This object represents value related to color calibration point.
	/// </summary>
    public struct ColorLegendTick
    {
        /// <param name="value">Value of this color calibration point.</param>
        /// <param name="proportion">Offset from the upper edge of color calibration bar; value from range [0; 1], where 0 is the beginning of color bar and 1 is the end of color bar. </param>
        public ColorLegendTick(object value, Double proportion)
        {
            // Proportion is stored as given; nothing here enforces the [0; 1] range.
            this.value = value;
            this.proportion = proportion;
        }

        /// <summary>
        /// Value shown by this calibration point.
        /// </summary>
        public object Value
        {
            get { return value; }
        }

        /// <summary>
        /// Offset from the beginning of the color calibration bar.
        /// </summary>
        public Double Proportion
        {
            get { return proportion; }
        }

        private readonly Object value;
        private readonly Double proportion;
    }


}
