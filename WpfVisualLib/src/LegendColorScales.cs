using System.Windows.Media;

namespace WpfVisualLib
{
    /// <summary>
    /// This class defines list of color scales that can be used.
    /// </summary>
    public static class LegendColorScales
	{
		/// <summary>
		/// Color scaling used by Matlab, with black (0) at the start and white (1) at the end of the scale. 
		/// </summary>
		public static LegendColorScale Gray
		{
			get
			{
				// Each getter builds a new instance on every access, so callers may change the
				// result without affecting other users.
				LegendColorScale ret = new LegendColorScale();
				ret.Name = "Gray";
				ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Black));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.White));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with blue (0) at the start and red (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Jet
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

                ret.Name = "Jet";

                // The stops are listed in ascending order of Value. InverseScale relies on this
                // order when it reverses the list.
                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Blue));
                ret.Scale.Add(new LegendColorScaleItem(0.25, Colors.Aqua));
                ret.Scale.Add(new LegendColorScaleItem(0.5, Colors.LimeGreen));
                ret.Scale.Add(new LegendColorScaleItem(0.75, Colors.Yellow));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Red));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling for color-blind users, with teal (0) at the start and indian red (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale ColorBlind
		{
			get
			{
                LegendColorScale ret = new LegendColorScale();
                ret.Name = "ColorBlind";
                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Teal));
                ret.Scale.Add(new LegendColorScaleItem(0.25, Colors.LightSeaGreen));
                ret.Scale.Add(new LegendColorScaleItem(0.5, Colors.PapayaWhip));
                ret.Scale.Add(new LegendColorScaleItem(0.75, Colors.Orange));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.IndianRed));

                return ret;
            }
		}

        /// <summary>
        /// The two-stop blue to red scale, with blue at 0 and red at 1.
        /// </summary>
        public static LegendColorScale Heat
        {
            get
            {
                LegendColorScale ret = new LegendColorScale();

                ret.Name = "Heat";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Blue));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Red));

                return ret;
            }
        }

		/// <summary>
		/// Color scaling used by Matlab, with magenta (0) at the start and yellow (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Spring
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Spring";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Magenta));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Yellow));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with sea green (0) at the start and yellow (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Summer
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Summer";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.SeaGreen));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Yellow));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with red (0) at the start and yellow (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Autumn
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Autumn";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Red));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Yellow));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with blue (0) at the start and green (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Winter
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Winter";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Blue));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Lime));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with cyan (0) at the start and magenta (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Cool
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Cool";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Aqua));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Magenta));

                return ret;
			}
		}

		/// <summary>
		/// Color scaling used by Matlab, with yellow (0) at the start and orange (1) at the end of the scale.
		/// </summary>
		public static LegendColorScale Wistia
		{
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Wistia";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Yellow));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.Orange));
                return ret;
			}
		}

        /// <summary>
        /// This scale has six stops at uneven positions (0, 0.35, 0.45, 0.65, 0.8, 1), so the
        /// colour bands are not of equal width.
        /// </summary>
        public static LegendColorScale Cold
        {
			get
			{
				LegendColorScale ret = new LegendColorScale();

				ret.Name = "Cold";

                ret.Scale.Add(new LegendColorScaleItem(0.0, Colors.Blue));
                // The stops must stay strictly ascending and lie within 0 to 1 for the mirrored
                // inverse to remain ordered.
                ret.Scale.Add(new LegendColorScaleItem(0.35, Colors.Aqua));
                ret.Scale.Add(new LegendColorScaleItem(0.45, Colors.Green));
                ret.Scale.Add(new LegendColorScaleItem(0.65, Colors.GreenYellow));
                ret.Scale.Add(new LegendColorScaleItem(0.8, Colors.Gray));
                ret.Scale.Add(new LegendColorScaleItem(1.0, Colors.DimGray));

                return ret;
			}
        }

    }
}
