/*
 * Shows the update prompt for a list of appcast items. The constructor builds the message from the
 * first item, renders release notes for every item whose description parses, and wires the
 * buttons. Install, remind and skip each report through Respond, which raises UserResponded at
 * most once per window because of the _responded latch. A user close reports None, while
 * IUpdateAvailable.Close sets the latch first, so a close requested through the interface raises
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using QuavaLia.App.Windows;
using QuavaLia.Core.Localization;
using QuavaLia.Core.ReleaseNotes;

namespace QuavaLia.App.Updates;

/// <summary>软件更新 - NetSparkle 发现新版本时的弹窗。</summary>
public partial class UpdateAvailableWindow : Window, IUpdateAvailable
{
    readonly List<AppCastItem> _updates;
    UpdateAvailableResult _result;
    /// <summary>
    /// Latches after the first response, so later clicks or the Closing event cannot raise
    /// UserResponded a second time.
    /// </summary>
    bool _responded;

    public UpdateAvailableWindow(List<AppCastItem> updates, string currentVersion)
    {
        InitializeComponent();
        WindowChromeHelper.Attach(this);
        _updates = updates;
        MessageText.Text = L.UpdateAvailableMessage(DisplayVersion(CurrentItem), currentVersion);
        BuildNotes();

        CloseButton.Click += (_, _) => Close();
        InstallButton.Click += (_, _) => Respond(UpdateAvailableResult.InstallUpdate);
        RemindButton.Click += (_, _) => Respond(UpdateAvailableResult.RemindMeLater);
        SkipButton.Click += (_, _) => Respond(UpdateAvailableResult.SkipUpdate);
        // Runs on every close but reports None only if no button answered earlier and
        // IUpdateAvailable.Close did not set the latch.
        Closing += (_, _) => Respond(UpdateAvailableResult.None);
    }

    public event UserRespondedToUpdate? UserResponded;
    public UpdateAvailableResult Result => _result;

    /// <summary>
    /// Falls back to an empty AppCastItem when the list is empty, so the message and the event
    /// still get a non-null item.
    /// </summary>
    public AppCastItem CurrentItem => _updates.FirstOrDefault() ?? new AppCastItem();

    internal static string DisplayVersion(AppCastItem item)
        => !string.IsNullOrWhiteSpace(item.ShortVersion) ? item.ShortVersion : item.Version ?? "";

    void Respond(UpdateAvailableResult result)
    {
        if (_responded) return;
        _responded = true;
        _result = result;
        UserResponded?.Invoke(this, new UpdateResponseEventArgs(result, CurrentItem));
    }

    /// <summary>把 appcast 里可解析的更新说明渲染成区块列表。</summary>
    void BuildNotes()
    {
        var lang = Strings.Language;
        bool hasNotes = false;
        foreach (var item in _updates)
        {
            // Items whose description does not parse into a release note are skipped and add no
            // divider.
            var note = ReleaseNotesCatalog.TryParseAppcastDescription(item.Description);
            if (note == null) continue;

            // A divider goes only before the second and later rendered notes, so the first block
            // has no rule above it.
            if (hasNotes)
            {
                // 版本之间的分隔线
                var divider = new Border { Height = 1, Margin = new Thickness(0, 14, 0, 14) };
                divider.SetResourceReference(Border.BackgroundProperty, "HairlineBrush");
                NotesPanel.Children.Add(divider);
            }
            hasNotes = true;

            var head = new DockPanel();
            var ver = Text("v" + DisplayVersion(item), 12, "TertiaryTextBrush");
            // The version label is added first and docked right, so the title added after it fills
            // the remaining width.
            DockPanel.SetDock(ver, Dock.Right);
            ver.Margin = new Thickness(12, 0, 0, 0);
            ver.VerticalAlignment = VerticalAlignment.Bottom;
            head.Children.Add(ver);
            var title = Text(note.Title(lang), 14, "PrimaryTextBrush");
            title.FontWeight = FontWeights.SemiBold;
            head.Children.Add(title);
            NotesPanel.Children.Add(head);

            var body = Text(note.Body(lang), 13, "SecondaryTextBrush");
            body.Margin = new Thickness(0, 8, 0, 0);
            NotesPanel.Children.Add(body);

            foreach (var b in note.Bullets(lang))
            {
                var row = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
                // The 5x5 box with a 2.5 corner radius is a circle. Its 8px top margin centres it
                // on a 21px first line (13 * 1.6, rounded), so it stays beside the first line when
                // the bullet wraps.
                var dot = new Border
                {
                    Width = 5, Height = 5, CornerRadius = new CornerRadius(2.5),
                    Margin = new Thickness(0, 8, 10, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                };
                dot.SetResourceReference(Border.BackgroundProperty, "CinnabarBrush");
                DockPanel.SetDock(dot, Dock.Left);
                row.Children.Add(dot);
                // Starts empty because the content goes in as inlines: a semibold title run, then
                // a plain detail run after a wide space.
                var t = Text("", 13, "SecondaryTextBrush");
                var titleRun = new System.Windows.Documents.Run(b.Title) { FontWeight = FontWeights.SemiBold };
                titleRun.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "PrimaryTextBrush");
                t.Inlines.Add(titleRun);
                t.Inlines.Add(new System.Windows.Documents.Run("　" + b.Detail));
                row.Children.Add(t);
                NotesPanel.Children.Add(row);
            }
        }

        // When no item yields a note, the whole notes section is hidden rather than left empty.
        if (!hasNotes) NotesSection.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Line height is the font size times 1.6, rounded, with block stacking so every line has that
    /// height: 13 gives 21, 14 gives 22 and 12 gives 19.
    /// </summary>
    TextBlock Text(string text, double size, string brushKey)
    {
        var t = new TextBlock
        {
            Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap,
            LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            LineHeight = Math.Round(size * 1.6),
        };
        // A resource reference keeps the brush bound to the key, so the text follows theme
        // resource changes.
        t.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
        return t;
    }

    void IUpdateAvailable.Show() { Show(); Activate(); }

    void IUpdateAvailable.BringToFront()
    {
        // A minimized window is restored first so that activation brings it into view.
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
    }

    void IUpdateAvailable.Close()
    {
        _responded = true; // 窗口是 NetSparkle 自己关的，不再回调
        Close();
    }

    void IUpdateAvailable.HideReleaseNotes() => NotesSection.Visibility = Visibility.Collapsed;
    void IUpdateAvailable.HideRemindMeLaterButton() => RemindButton.Visibility = Visibility.Collapsed;
    void IUpdateAvailable.HideSkipButton() => SkipButton.Visibility = Visibility.Collapsed;
}
