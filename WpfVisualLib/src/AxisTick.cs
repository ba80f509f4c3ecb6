using System;

namespace WpfVisualLib
{
    /// <summary>
    /// This object represents value related axis calibration point.
    /// </summary>
    public struct AxisTick
    {

        /// <summary>
        /// A tick on an axis that holds the value it shows and whether it is drawn long or short.
        /// </summary>
        public AxisTick(object value, bool isLong)
        {
            this.value = value;
            this.isLong = isLong;
        }

        /// <summary>
        /// Value shown by this calibration point.
        /// </summary>
        public object Value
        {
            get { return value; }
        }

        /// <summary>
        /// Whether calibration point is long or short.
        /// </summary>
        public Boolean IsLong
        {
            get { return isLong; }
        }

        private readonly Object value;
        private readonly Boolean isLong;
    }
}
