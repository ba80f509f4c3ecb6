using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace WpfVisualLib
{
	/// <summary>
	/// This class is the 'brick' of color legend. This class is used to create control that shows picture of variation of color and real values (min, max and count ticks).
	/// </summary>
	public class ColorLegendViewModel : WpfVisualLibViewModelBase
	{
        private double start = 0;

        public string Title
		{
			get
			{
                return title;
            }
			set
			{
                title = value;
                OnPropertyChanged("Title");
            }
		}

		public double Start
		{
			get
			{
				return start;
			}
			set
			{
                start = value;
                OnPropertyChanged("Start");
			}
		}
		
		public double Stop
		{
			get
			{
				return stop;
			}
			set
			{
                stop = value;
                OnPropertyChanged("Stop");
			}
		}

		public double Length
		{
            get
            {
                return length;
            }
		}

		public double Width
		{
            get
            {
                return width;
            }
		}
		
		/// <summary>
		/// Pixels per unit of value. With length 200 and range 0 to 1 it is 200. It becomes
		/// infinite when Start equals Stop.
		/// </summary>
		public double Scale
		{
			get
			{
				return length / (stop - start);
			}
		}

		public int TickCount
		{
			get
			{
				return tickCount;
			}
			set
			{
                tickCount = value;
                OnPropertyChanged("TickCount");
			}
		}

		public int Decimals
		{
			get
			{
				return decimals;
			}
			set
			{
                // The value is clamped to 0 to 10, so -3 becomes 0 and 15 becomes 10.
                decimals = Math.Max(0, Math.Min(10, value));
                OnPropertyChanged("Decimals");
			}
		}

		public LegendColorScale ColorScale
		{
			get
			{
				return colorScale;
			}
			set
			{
				colorScale = value;
                OnPropertyChanged("ColorScale");
            }
		}

		public double FontSize
		{
			get
            {
                return fontSize;
            }
			set
			{
                fontSize = value;
                OnPropertyChanged("FontSize");
			}
		}

		public FontWeight FontWeight
		{
			get
            {
                return fontWeight ;
            }
			set
			{
				fontWeight  = value;
                OnPropertyChanged("FontWeight");
            }
		}

		public FontWeight TitleFontWeight
		{
            get
            {
                return titleFontWeight;
            }
            set
            {
                titleFontWeight = value;
                OnPropertyChanged("TitleFontWeight");
            }
		}

		public Color TextColor
		{
			get
			{
                return textColor;
            }
			set
			{
                textColor = value;
                OnPropertyChanged("TextColor");
			}
		}

        public Color Background
        {
            get
            {
                return background;
            }
            set
            {
                background = value;
                OnPropertyChanged("Background");
            }
        }

        private string title = "";
        private double stop = 1.0;
        private double length = 200;
        private double width = 20.0;
        private int tickCount = 6;
        private int decimals = 2;
        /// <summary>
        /// Each legend gets its own fresh Jet instance, because the getter builds a new one on
        /// every access.
        /// </summary>
        private LegendColorScale colorScale = LegendColorScales.Jet;
        private double fontSize = 10.0;
        private FontWeight fontWeight = FontWeights.Normal;
        private FontWeight titleFontWeight = FontWeights.Bold;
        private Color textColor = Colors.Black;
        private Color background = Colors.White;

        public ColorLegendViewModel()
		{
		}

        /// <summary>
        /// Constructor that fills all fields of class.
        /// </summary>
        /// <param name="title">Title of color legend (e.g. name of axis that reprezent data).</param>
        /// <param name="start">Minimal value that should be shown by color legend.</param>
        /// <param name="stop">Maximal value that should be shown by color legend.</param>
        /// <param name="color">Color that is chosen for visualization of value range.</param>
        /// <param name="decimals">Number of fractional digits of double values that is shown. Number should be non negative and small (0 to 10 are sane values).</param>
        /// <param name="fontSize">The size of font.</param>
        /// <param name="fontWeight">The type of a normal font.</param>
        /// <param name="titleFontWeight">The type of a title font.</param>
        /// <param name="textColor">Text color.</param>
        /// <param name="backgroundColor">Background color.</param>
		public ColorLegendViewModel(string title ,double start, double stop, LegendColorScale color, int decimals, 
			double fontSize, FontWeight fontWeight, FontWeight titleFontWeight, Color textColor, Color backgroundColor)
		{
			Title = title;
			Start = start;
			Stop = stop;
			ColorScale = color;
            Decimals = decimals;
			FontSize = fontSize;
			FontWeight = fontWeight;
			TitleFontWeight = titleFontWeight;
			TextColor = textColor;
			Background = backgroundColor;
		}

        /// <summary>
        /// Fill enumerator with ticks (color calibration points).
        /// </summary>
		public IEnumerable<ColorLegendTick> Ticks()
		{
			if (!IsConsistent)
				yield break;

			double startResult = Start;
			double stopResult = Stop;

			if (startResult == stopResult || TickCount < 2)
				yield break;

			// With Start 0, Stop 1 and 6 ticks, the step is 0.2.
			double tickStep = (stopResult - startResult) / (TickCount - 1);

			for (int i = 0; i < TickCount; i++)
			{
				// Proportion runs 0, 0.2 and so on up to 1. Tick i is at Start plus i times the
				// step, so the last tick lands on Stop.
				yield return new ColorLegendTick(startResult + tickStep * i, (double)i / (TickCount - 1));
			}

		}

		/// <summary>
		/// True only when both ends are finite numbers and differ from each other. A reversed range
		/// with Start greater than Stop still counts as consistent.
		/// </summary>
		public bool IsConsistent
		{
            get
            {
                try
                {
                    if ((Double.IsNaN(Start)) || (Double.IsInfinity(Start))) return false;
                    if ((Double.IsNaN(Stop)) || (Double.IsInfinity(Stop))) return false;

                    if ((Start == Stop)) return false;

                    return true;
                }
                catch (InvalidCastException)
			    {
				    return false;
			    }
            }
		}
	}
}
