/*
 * Two one-way WPF value converters that also act as markup extensions. Each hands out one shared
 * instance from ProvideValue, so XAML can use them inline.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace SOLLATRA.SeaTag.SeaLib.AutoUpdate
{
    /// <summary>
    /// Turns a date string, parsed with the invariant culture, into day.month.year with two-digit
    /// day and month. A non-string value or a target type other than string gives null, and an
    /// unparseable string throws FormatException.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class DateConverter : MarkupExtension, IValueConverter
    {
        private static DateConverter _converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) _converter = new DateConverter();
            return _converter;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string))
                return null;
            if (!(value is string))
                return null;
            return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture).ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Passes a string through unchanged when the target type is string, and returns null for
    /// anything else.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class HtmlConverter : MarkupExtension, IValueConverter
    {
        private static HtmlConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) _converter = new HtmlConverter();
            return _converter;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string))
                return null;

            var s = value as string;
            if (s == null)
                return null;
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
