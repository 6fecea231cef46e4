using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using QuavaLia.App.Pages.ViewModels;
using QuavaLia.App.Theme;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Pages;

/// <summary>
/// The dashboard. A child alone cannot tell "mounted" from "entering", so the
/// page drives the reveal time on its own <see cref="HomePageViewModel"/> from
/// Loaded, delays don't stack on a returning visit, and reduced motion keeps
/// everything static.
/// </summary>
public partial class HomePage : UserControl
{
    public HomePage()
    {
        InitializeComponent();

        StatGrid.SizeChanged += (_, _) => AlignHotkeyCard();
        LeftContent.SizeChanged += (_, _) => AlignHotkeyCard();
        Loaded += (_, _) => AlignHotkeyCard();

        Loaded += (_, _) => StartReveal();
        Unloaded += (_, _) => StopReveal();
    }

    private readonly Stopwatch _reveal = new();
    private HomePageViewModel? _revealVm;

    private void StartReveal()
    {
        if (DataContext is not HomePageViewModel vm || Motion.ReduceMotion) return;

        _revealVm = vm;
        vm.SetRevealTime(0);
        _reveal.Restart();
        CompositionTarget.Rendering -= OnRevealFrame;
        CompositionTarget.Rendering += OnRevealFrame;
    }

    private void OnRevealFrame(object? sender, EventArgs e)
    {
        var t = _reveal.Elapsed.TotalSeconds;
        _revealVm?.SetRevealTime(t);
        if (t >= HomeReveal.Total) StopReveal();
    }

    private void StopReveal()
    {
        CompositionTarget.Rendering -= OnRevealFrame;
        _reveal.Reset();
        _revealVm?.SetRevealTime(HomeReveal.Total);
        _revealVm = null;
    }

    /// <summary>
    /// The hotkey card shares the overview header's top edge and the stat grid's
    /// bottom edge — startup included, where both keep lengthening until the ease settles.
    /// </summary>
    private void AlignHotkeyCard()
    {
        if (!StatGrid.IsLoaded) return;

        var top = OverviewHeader.TranslatePoint(new Point(0, 0), LeftContent).Y;
        var bottom = StatGrid.TranslatePoint(new Point(0, StatGrid.ActualHeight), LeftContent).Y;
        HotkeyCard.Margin = new Thickness(0, top, 0, 0);
        HotkeyCard.MinHeight = Math.Max(0, bottom - top);
    }
}

/// <summary>
/// Cell reveal for the heat strips. Converts bind against the reveal time, so
/// an item that already derives this value once a frame needs no second
/// subscription.
/// </summary>
public sealed class HeatRevealConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (values is [double t, HomePageViewModel.HeatDay day])
            return HomeReveal.Cell(t, day.Column, day.Columns);
        return 1.0;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
