using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using FlexNet;
using LicenseManagementUtility.Utils;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Shows a license state in the lists by its localized description, or by its tooltip text
    /// when the converter parameter is "ToolTip".
    /// </summary>
    public class LicenseStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum state))
            {
                return null;
            }

            if ("ToolTip".Equals(parameter))
            {
                return state.GetType().GetField(state.ToString())?.GetCustomAttribute<LocalizedToolTipAttribute>()?.ToolTip;
            }

            return CommonLibrary.GetDescriptionForEnum(state);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
