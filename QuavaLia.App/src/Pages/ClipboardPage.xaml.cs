/*
 * Connects a clipboard view model to this page's tab panes and modal host. On Loaded the page
 * attaches to the DataContext view model, forwarding its property changes and toast requests, then
 * activates it. On Unloaded it detaches. A TabIndex change cross-fades the history and phrase
 * panes. Editing and IsClearConfirmOpen open or close their dialogs. When the host closes a dialog
 * itself, OnModalClosed resets the matching view-model value so the two never disagree.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Pages.Dialogs;
using QuavaLia.App.Pages.ViewModels;
using QuavaLia.App.Theme;

namespace QuavaLia.App.Pages;

public partial class ClipboardPage : UserControl

{

    public ClipboardPage()

    {

        InitializeComponent();



        // Subscribed once here rather than on Loaded, so it stays in place across unloads; the
        // handler returns early while no view model is attached.
        Host.Closed += OnModalClosed;



        Loaded += (_, _) =>

        {

            Attach(DataContext as ClipboardPageViewModel);

            _vm?.Activate();

        };

        Unloaded += (_, _) =>

        {

            Attach(null);

        };

    }







    private ClipboardPageViewModel? _vm;



    /// <summary>
    /// Unsubscribing the previous view model first means a page that is loaded again never holds a
    /// second subscription. A newly attached model gets its tab applied without animation, so the
    /// panes snap to the current tab.
    /// </summary>
    private void Attach(ClipboardPageViewModel? vm)

    {

        if (_vm is not null)

        {

            _vm.PropertyChanged -= OnVmChanged;

            _vm.ToastRequested -= PageToast.Show;

        }

        _vm = vm;

        if (_vm is not null)

        {

            _vm.PropertyChanged += OnVmChanged;

            _vm.ToastRequested += PageToast.Show;

            ApplyTab(animate: false);

        }

    }



    /// <summary>

    /// Cross-fades between history and phrases (opacity over 180ms), and keeps

    /// the inactive panes non-interactive.

    /// </summary>

    private void ApplyTab(bool animate)

    {

        if (_vm is null) return;

        var history = _vm.IsHistoryTab;

        // Fade duration in seconds: 0.18 when animated, 0 for an instant switch.
        var dur = animate ? 0.18 : 0;

        foreach (FrameworkElement e in new FrameworkElement[] { HistoryAction, HistoryCount, HistoryList, HistoryFoot })

            Fade(e, history, dur);

        foreach (FrameworkElement e in new FrameworkElement[] { PhraseAction, PhraseCount, PhraseList, PhraseFoot })

            Fade(e, !history, dur);

    }



    private static void Fade(FrameworkElement e, bool show, double seconds)

    {

        // Hit testing changes at once, so a pane that is fading out ignores clicks during the
        // fade.
        e.IsHitTestVisible = show;

        if (show) e.Visibility = Visibility.Visible;

        Motion.Animate(e, OpacityProperty, show ? 1 : 0, seconds, completed: () =>

        {

            // Collapses only if the pane is still hidden, because a later fade-in may have
            // re-enabled hit testing before this fade-out finished.
            if (!e.IsHitTestVisible) e.Visibility = Visibility.Collapsed;

        });

    }



    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)

    {

        if (_vm is null) return;

        switch (e.PropertyName)

        {

            case nameof(ClipboardPageViewModel.TabIndex):

                ApplyTab(animate: IsLoaded);

                break;

            case nameof(ClipboardPageViewModel.Editing):

                // A null Editing closes the host only when it shows a phrase editor, so an open
                // clear-confirm dialog is left alone.
                if (_vm.Editing is { } edit)

                    Host.Open(new PhraseEditorDialog { DataContext = edit, Tag = _vm });

                else if (Host.IsOpen && Host.ModalContent is PhraseEditorDialog)

                    Host.Close();

                break;

            case nameof(ClipboardPageViewModel.IsClearConfirmOpen):

                if (_vm.IsClearConfirmOpen)

                    Host.Open(new ClearClipboardDialog { DataContext = _vm });

                else if (Host.IsOpen && Host.ModalContent is ClearClipboardDialog)

                    Host.Close();

                break;

        }

    }



    private void OnModalClosed(object content)

    {

        if (_vm is null) return;

        // The reference check makes a closing stale editor, whose state is no longer the current
        // Editing, leave the newer edit untouched.
        if (content is PhraseEditorDialog pe && ReferenceEquals(pe.DataContext, _vm.Editing))

            _vm.Editing = null;

        else if (content is ClearClipboardDialog)

            _vm.IsClearConfirmOpen = false;

    }

}
