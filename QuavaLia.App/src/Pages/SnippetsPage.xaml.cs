/*
 * Opens a snippet editor in the modal host whenever the view model's Editing value is set, and
 * closes the host when it is cleared. Loaded attaches to the DataContext view model and activates
 * it. Unloaded detaches. A dialog the host closes clears Editing only if it was editing the
 * current state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Pages.Dialogs;
using QuavaLia.App.Pages.ViewModels;

namespace QuavaLia.App.Pages;

public partial class SnippetsPage : UserControl

{

    public SnippetsPage()

    {

        InitializeComponent();



        Host.Closed += content =>

        {

            if (_vm is not null && content is SnippetEditorDialog dlg &&

                ReferenceEquals(dlg.DataContext, _vm.Editing))

                _vm.Editing = null;

        };



        Loaded += (_, _) =>

        {

            Attach(DataContext as SnippetsPageViewModel);

            _vm?.Activate();

        };

        Unloaded += (_, _) =>

        {

            Attach(null);

        };

    }







    private SnippetsPageViewModel? _vm;



    private void Attach(SnippetsPageViewModel? vm)

    {

        if (_vm is not null) _vm.PropertyChanged -= OnVmChanged;

        _vm = vm;

        if (_vm is not null) _vm.PropertyChanged += OnVmChanged;

    }



    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)

    {

        if (e.PropertyName != nameof(SnippetsPageViewModel.Editing)) return;

        if (_vm is null) return;



        // The view model is passed as Tag next to the edit state. A null Editing closes any open
        // modal, whatever it shows.
        if (_vm.Editing is { } edit)

            Host.Open(new SnippetEditorDialog { DataContext = edit, Tag = _vm });

        else if (Host.IsOpen)

            Host.Close();

    }

}
