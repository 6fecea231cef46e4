/*
 * Shows release notes as a detail pane beside a clickable timeline of every note in the catalog.
 * Render rebuilds both from _selected and runs again when the language changes. Select re-renders,
 * then cross-fades the old and new timeline rows through the handles stored in _rows. Closing only
 * hides the window, so ShowNote can reopen the same instance and scroll the timeline to the chosen
 * row after layout.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;
using QuavaLia.Core.ReleaseNotes;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Windows;

/// <summary>软件更新 - 图文发布说明窗口</summary>
public partial class WhatsNewWindow : Window
{
    const double SelectSeconds = 0.15;
    ReleaseNote? _current;
    string _selected = "";
    /// <summary>
    /// Maps each version to its row's selection bar and two stacked title copies; every Render
    /// rebuilds it and Select reads it to animate.
    /// </summary>
    readonly Dictionary<string, (Border bar, UIElement selectedTitle, UIElement plainTitle)> _rows = new();

    public WhatsNewWindow(IShell shell)
    {
        InitializeComponent();
        WindowChromeHelper.Attach(this);
        CloseButton.Click += (_, _) => Close();
        ViewAllButton.Click += (_, _) => shell.OpenUrl("https://www.quavalia.com/help/release-notes.html");
        HeroButton.Click += (_, _) => { if (_current is { } n) shell.OpenUrl(n.WebUrl); };
        LearnMoreButton.Click += (_, _) => { if (_current is { } n) shell.OpenUrl(n.WebUrl); };
        // Queues the re-render on the dispatcher instead of running it inside the event handler.
        Strings.LanguageChanged += () => Dispatcher.BeginInvoke(Render);
    }

    /// <summary>首启弹窗判定，并记录策略给出的已显示版本。</summary>
    public static bool ShouldShowOnLaunch(Preferences prefs, string currentVersion)
    {
        var decision = WhatsNewPolicy.Evaluate(currentVersion, prefs.LastShownReleaseNotesVersion, prefs.DidCompleteOnboarding);
        // The version the policy returns is stored whether or not the window is shown.
        prefs.LastShownReleaseNotesVersion = decision.LastShownVersion;
        return decision.Show;
    }

    /// <summary>打开并聚焦指定版本；缺省聚焦最新。</summary>
    public void ShowNote(string? focusVersion = null)
    {
        // An unknown or empty version still renders something, because Render falls back to the
        // first note.
        _selected = focusVersion ?? ReleaseNotesCatalog.Latest?.Version ?? "";
        Render();
        Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        // 聚焦行需等布局完成后才知道位置
        Dispatcher.BeginInvoke(ScrollTimelineToSelected,
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>把聚焦行滚动到时间轴的视口中央。</summary>
    void ScrollTimelineToSelected()
    {
        if (_current == null) return;
        foreach (var item in Timeline.Items)
        {
            // Rows are matched on their Tag, which TimelineRow sets to the note version.
            if (item is not FrameworkElement row || !Equals(row.Tag, _current.Version)) continue;
            var pt = row.TranslatePoint(new Point(0, 0), Timeline);
            double top = pt.Y + Timeline.Margin.Top;
            // Centres the row with offset = top + height/2 - viewport/2, clamped at zero. A row at
            // 400 with height 60 in a 300 viewport gives 280; a row near the top gives 0.
            TimelineScroll.ScrollToVerticalOffset(
                Math.Max(0, top + row.ActualHeight / 2 - TimelineScroll.ViewportHeight / 2));
            break;
        }
    }

    void Render()
    {
        var all = ReleaseNotesCatalog.All;
        // If _selected matches no note, the first note is shown; an empty catalog returns without
        // touching the window.
        var n = all.FirstOrDefault(x => x.Version == _selected) ?? all.FirstOrDefault();
        if (n == null) return;
        var lang = Strings.Language;
        _current = n;

        TitleText.Text = n.Title(lang);
        BodyText.Text = n.Body(lang);
        BulletList.ItemsSource = n.Bullets(lang);
        HeroArt.Hero = n.Hero;
        HeroArt.Refresh();
        DetailScroll.ScrollToTop();

        // The whole timeline is rebuilt, so each new row starts in its final state without
        // animation.
        Timeline.Items.Clear();
        _rows.Clear();
        foreach (var note in all) Timeline.Items.Add(TimelineRow(note, note.Version == n.Version, lang));
    }

    void Select(string version)
    {
        if (version == _selected) return;
        var oldSelected = _selected;
        _selected = version;
        Render();
        // Render has already drawn the final state, so each of the two affected rows first snaps
        // back to how it looked, then animates over SelectSeconds. Moving from 1.2 to 1.3, row 1.2
        // snaps to selected and fades to plain, while row 1.3 snaps to plain and fades to
        // selected. An old selection with no row, such as an empty string, is skipped.
        foreach (var rowVersion in new[] { oldSelected, version })
        {
            if (_rows.TryGetValue(rowVersion, out var row))
            {
                SetRow(row, rowVersion == oldSelected, 0);   // pin each to its own state
                SetRow(row, rowVersion == version, SelectSeconds);
            }
        }
    }

    static readonly System.Windows.Media.Animation.KeySpline EaseInOut =
        new(0.42, 0, 0.58, 1);

    static void SetRow((Border bar, UIElement selectedTitle, UIElement plainTitle) row, bool selected, double seconds)
    {
        // Selected shows the bar and the semibold title copy and hides the plain copy; unselected
        // does the reverse, all with the shared easing curve.
        Theme.Motion.Animate(row.bar, UIElement.OpacityProperty, selected ? 1.0 : 0.0, seconds, EaseInOut);
        Theme.Motion.Animate(row.selectedTitle, UIElement.OpacityProperty, selected ? 1.0 : 0.0, seconds, EaseInOut);
        Theme.Motion.Animate(row.plainTitle, UIElement.OpacityProperty, selected ? 0.0 : 1.0, seconds, EaseInOut);
    }

    Button TimelineRow(ReleaseNote n, bool selected, UiLanguage lang)
    {
        var dateBlock = new TextBlock
        {
            Text = n.Date(lang), FontSize = 14,
            Margin = new Thickness(18, 9, 0, 9),
        };
        dateBlock.SetResourceReference(TextBlock.ForegroundProperty, "SecondaryTextBrush");

        var grid = new Grid();
        var bar = new Border { Width = 3, HorizontalAlignment = HorizontalAlignment.Left };
        bar.SetResourceReference(Border.BackgroundProperty, "InkBrush");
        var selectedTitle = TimelineTitle(n, lang, FontWeights.SemiBold, 1.0);
        // The plain copy keeps its 0.78 opacity on the inner TextBlock, separate from the outer
        // Border opacity that SetRow animates.
        var plainTitle = TimelineTitle(n, lang, FontWeights.Normal, 0.78);
        // Children share one cell and stack in add order, so the bar draws over both titles and
        // the two titles can cross-fade in place.
        grid.Children.Add(plainTitle); grid.Children.Add(selectedTitle); grid.Children.Add(bar);
        var row = (bar, selectedTitle, plainTitle);
        SetRow(row, selected, 0);
        _rows[n.Version] = row;

        var stack = new StackPanel { Background = Brushes.Transparent, Margin = new Thickness(0, 0, 20, 0) };
        stack.Children.Add(dateBlock); stack.Children.Add(grid);
        var b = new Button
        {
            Content = stack, Style = (Style)FindResource("PlainButton"),
            HorizontalContentAlignment = HorizontalAlignment.Stretch, // full-width row; text sits at its own L/R margins
            Focusable = false, Tag = n.Version,
        };
        // Each row's click handler captures its own version and routes it through Select to
        // animate the change.
        b.Click += (_, _) => Select(n.Version);
        return b;
    }

    static Border TimelineTitle(ReleaseNote n, UiLanguage lang, FontWeight weight, double inkOpacity)
    {
        var t = new TextBlock
        {
            Text = n.Title(lang), FontSize = 15, FontWeight = weight,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(30, 9, 0, 9),
            Opacity = inkOpacity, LineStackingStrategy = LineStackingStrategy.BlockLineHeight, LineHeight = 23,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        return new Border { Child = t };
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancelling the close and hiding the window keeps this instance alive, so later ShowNote
        // calls show the same window again.
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
