using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuavaLia.App.Pages;

/// <summary>
/// Custom page menus (clipboard items, dictionary groups) open on a plain
/// left-click of the toggle, anchored below it. The underlying control's own
/// ContextMenu opening is suppressed so the framework never opens a second one
/// (which would always be dismissed by the very click that opens it).
/// </summary>
public static class PageMenu
{
    public static readonly DependencyProperty OpenOnClickProperty =
        DependencyProperty.RegisterAttached("OpenOnClick", typeof(bool), typeof(PageMenu),
            new PropertyMetadata(false, OnChanged));

    public static bool GetOpenOnClick(DependencyObject d) => (bool)d.GetValue(OpenOnClickProperty);
    public static void SetOpenOnClick(DependencyObject d, bool v) => d.SetValue(OpenOnClickProperty, v);

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ButtonBase button || e.NewValue is not true) return;

        button.ContextMenuOpening += (_, args) => args.Handled = true;
        button.Click += (_, _) =>
        {
            var menu = button.ContextMenu;
            if (menu is null) return;

            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Bottom;
            menu.HorizontalOffset = -12;
            menu.VerticalOffset = -8;
            menu.IsOpen = true;
        };
    }
}
