using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EasySetup.App.View
{
    /// <summary>
    /// Turns a view model's state into what the views show: a bool, or an enum value named in the
    /// parameter (names separated by commas), gives true or Visible. Back from a checked radio
    /// button it gives the enum value named in the parameter.
    /// </summary>
    public class StateConverter : IValueConverter
    {
        public static StateConverter Instance { get; } = new StateConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var match = value is bool b ? b
                : value != null && parameter is string names && names.Split(',').Contains(value.ToString());
            if (targetType == typeof(Visibility))
            {
                return match ? Visibility.Visible : Visibility.Collapsed;
            }
            return match;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
