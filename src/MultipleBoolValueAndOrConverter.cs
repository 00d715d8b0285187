/*
 * Value converters for WPF bindings: three map between bool and Visibility or invert a bool, and
 * one maps an int count to Visibility. Each Convert casts the incoming value directly, so the
 * binding source must supply a boxed bool or int. A null or mismatched value throws rather than
 * falling back. Each ConvertBack only reverses the matching Convert.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// False gives Visible and true gives Collapsed. ConvertBack returns true for any value other
    /// than Visible, which matches that inversion.
    /// </summary>
    class Bool2VisibilityConverter_Opposite : IValueConverter
    {
        #region IValueConverter Members
        
        /// <summary>
        /// Visibility.Hidden is never produced; a hidden element would need another converter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)(value)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (System.Windows.Visibility)value != System.Windows.Visibility.Visible;
        }

        #endregion
    }

    /// <summary>
    /// True gives Visible, and ConvertBack gives true for Visible.
    /// </summary>
    class Bool2VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)(value)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (System.Windows.Visibility)value == System.Windows.Visibility.Visible;
        }

        #endregion
    }

    /// <summary>
    /// Convert and ConvertBack both negate, so a TwoWay binding round-trips: a source true shows as
    /// false and writes back as true.
    /// </summary>
    class Bool2BoolConverter_Opposite : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        #endregion
    }

    class Int2VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members


        /// <summary>
        /// Only zero collapses the element, so a negative value still shows it: 0 gives Collapsed,
        /// while 3 and -1 both give Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            return ((int)value == 0) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible and not-Visible can be told apart, so the original count is lost: a
            // Convert of 5 comes back as 1, and Hidden gives 0.
            return (System.Windows.Visibility)value == System.Windows.Visibility.Visible ? 1 : 0;
        }

        #endregion
    }

 

}
