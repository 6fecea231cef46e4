/*
 * Two WPF value converters: one lets a radio button track an enum binding and writes its parameter
 * back only when the button becomes checked, and the other turns a bool into Visible or Collapsed,
 * with an optional inversion.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuavaLia.App.Theme;

/// 单选组件绑定枚举用：值等于参数时为 true（可双向，选中即写回）。
public sealed class EnumEqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is not null && parameter is not null && value.Equals(parameter);

    /// <summary>
    /// Unchecking returns Binding.DoNothing, so the source keeps the value that the newly checked
    /// sibling writes.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is true && parameter is not null ? parameter : Binding.DoNothing;
}

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public bool Invert { get; set; }

    /// <summary>
    /// This parses as (value is true) != Invert, so null and non-bool values count as false; with
    /// Invert set, true gives Collapsed and false gives Visible.
    /// </summary>
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is true != Invert ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
