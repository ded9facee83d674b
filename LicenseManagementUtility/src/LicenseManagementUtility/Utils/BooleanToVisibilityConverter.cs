using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Shows the element when the bound value is true and hides it otherwise. Hidden still keeps
    /// the element's layout space, unlike Collapsed.
    /// </summary>
    class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert method.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
          // The unboxing cast throws when the bound value is null or is not a bool.
          if (((bool)value))
            return Visibility.Visible;
          else
            return Visibility.Hidden;
        }
        /// <summary>
        /// ConvertBack method.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
          // Any value other than Visible, including Collapsed, converts back to false.
          if ((Visibility)value == Visibility.Visible)
            return true;
          else
            return false;
        }
    }
}
