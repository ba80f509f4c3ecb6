using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WpfVisualLib
{
    /// <summary>
    /// Converts a Color and an active flag into a brush, and returns a transparent brush when the
    /// flag is false.
    /// </summary>
    public class ColorToBrushMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a color and an active flag to a colored or transparent brush.
        /// </summary>
        /// <param name="value">Expected that array contains: {Color, is active (bool)}</param>
        /// <param name="targetType">Expected type of brush</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">Unused</param>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            Color col;
            bool isActive;

            // Only an unboxed Color is accepted in the first slot; a Brush or a string here
            // throws.
            if (value[0] is Color)
            {
                col = (Color)value[0];
            }
            else
            {
                // The message reports the type of the array, not the type of the offending
                // element.
                Type type = value.GetType();

                throw new InvalidOperationException($"Unsupported type [{type.Name}]");
            }

            // The second slot must be a bool, so the bound source cannot be a nullable or string
            // flag.
            if (value[1] is bool)
            {
                isActive = (bool)value[1];
            }
            else
            {
                Type type = value.GetType();

                throw new InvalidOperationException($"Unsupported type [{type.Name}]");
            }


            // Only an exact Brush target is served; any other target type, including
            // SolidColorBrush, falls through to the throw.
            if (targetType == typeof(Brush))
            {
                if (isActive)
                {
                    // A new brush is created on every conversion, so nothing is shared between
                    // bindings.
                    return new SolidColorBrush(col);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }

            Type type1 = value.GetType();

            throw new InvalidOperationException($"Unsupported type [{type1.Name}]");
        }

        /// <summary>
        /// Converting back is not supported; always throws.
        /// </summary>
        /// <param name="value">Unused</param>
        /// <param name="targetType">Unused</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">Unused</param>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Any attempt to convert back throws, so bindings using this converter must be
            // one-way.
            throw new ArgumentException("Invalid argument/return type. Expected argument: Brush" +
                                        " and return type: Color");
        }
    }
}
