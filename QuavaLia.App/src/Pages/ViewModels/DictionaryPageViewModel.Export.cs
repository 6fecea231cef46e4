/*
 * Writes every term in the store to a CSV file the user picks, using DictionaryCsv.Write, then
 * reports either the term count or a failure through ImportMessage.
 */
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Text;
using Microsoft.Win32;

namespace QuavaLia.App.Pages.ViewModels;

/// CSV export of the ledger, in the `term,hint` shape the import reads back.
public sealed partial class DictionaryPageViewModel
{
    public string ExportCsvLabel => Strings.Get("dictExportCSV");

    [RelayCommand]
    private void ExportCsv()
    {
        var dialog = new SaveFileDialog
        {
            FileName = "dictionary.csv",
            Filter = "CSV (*.csv)|*.csv",
        };
        if (dialog.ShowDialog() != true) return;
        // The list is read once, so the count shown is the count of the same list that was
        // written.
        var terms = _store.Terms;
        try
        {
            // The UTF8Encoding argument makes the file start with a UTF-8 byte order mark.
            File.WriteAllText(dialog.FileName, DictionaryCsv.Write(terms), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            ImportMessage = Strings.Format("dictExportCSVDone", terms.Count);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            ImportMessage = Strings.Get("dictExportCSVFailed");
        }
    }
}
