/*
 * Declares two filter choices; the default value, zero, is All.
 */
namespace QuavaLia.App.Pages.ViewModels;

public enum HistoryFilter
{
    All,
    Dictation,
}
