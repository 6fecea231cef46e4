/*
 * Keeps a dictionary view model's add and review flags in step with a modal host, and focuses the
 * search field when search opens. Loaded attaches to the DataContext view model and activates it.
 * Unloaded deactivates it before detaching. When the host closes a dialog itself, the matching
 * flag is cleared.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Pages.Dialogs;
using QuavaLia.App.Pages.ViewModels;

namespace QuavaLia.App.Pages;

public partial class DictionaryPage : UserControl

{

    public DictionaryPage()

    {

        InitializeComponent();

        Host.Closed += OnModalClosed;



        Loaded += (_, _) =>

        {

            Attach(DataContext as DictionaryPageViewModel);

            _vm?.Activate();

        };

        Unloaded += (_, _) =>

        {

            // Must run before Attach(null), which clears _vm.
            _vm?.Deactivate();

            Attach(null);

        };

    }







    private DictionaryPageViewModel? _vm;



    private void Attach(DictionaryPageViewModel? vm)

    {

        if (_vm is not null) _vm.PropertyChanged -= OnVmChanged;

        _vm = vm;

        if (_vm is not null) _vm.PropertyChanged += OnVmChanged;

    }



    /// <summary>
    /// There is no null guard here; the search branch uses a null-conditional check, and SyncModal
    /// has its own guard.
    /// </summary>
    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)

    {

        switch (e.PropertyName)

        {

            case nameof(DictionaryPageViewModel.IsAddOpen):

            case nameof(DictionaryPageViewModel.IsReviewOpen):

                SyncModal();

                break;

            case nameof(DictionaryPageViewModel.IsSearchOpen):

                // The search box becomes a real TextBox only while open — focus it

                // once the layout pass has mounted it.

                if (_vm?.IsSearchOpen == true)

                    Dispatcher.BeginInvoke(() => SearchField.Focus(),

                        System.Windows.Threading.DispatcherPriority.Input);

                break;

        }

    }



    /// <summary>

    /// Makes the modal host reflect the page state: opens the add/review dialog

    /// when a flag turns on, closes it when both flags turn off.

    /// </summary>

    private void SyncModal()

    {

        if (_vm is null) return;

        // Add wins when both flags are set: its dialog opens and the method returns. Either dialog
        // opens only if the host is not already showing it, so repeated notifications do not
        // rebuild it. Example: IsAddOpen is true while the review dialog is shown, so an
        // AddWordDialog replaces it.
        if (_vm.IsAddOpen && (!Host.IsOpen || Host.ModalContent is not AddWordDialog))

        {

            Host.Open(new AddWordDialog { DataContext = _vm });

            return;

        }



        if (_vm.IsReviewOpen && (!Host.IsOpen || Host.ModalContent is not ReviewCandidatesDialog))

        {

            Host.Open(new ReviewCandidatesDialog { DataContext = _vm });

            return;

        }



        // This closes whatever the host shows, but only after both flags are off.
        if (!_vm.IsAddOpen && !_vm.IsReviewOpen && Host.IsOpen)

            Host.Close();

    }



    private void OnModalClosed(object content)

    {

        if (_vm is null) return;

        if (content is AddWordDialog) _vm.IsAddOpen = false;

        else if (content is ReviewCandidatesDialog) _vm.IsReviewOpen = false;

    }

}
