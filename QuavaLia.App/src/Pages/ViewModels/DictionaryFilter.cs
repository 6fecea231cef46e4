/*
 * Declares three filter choices; the default value, zero, is All.
 */
namespace QuavaLia.App.Pages.ViewModels;

public enum DictionaryFilter
{
    All,
    AutoAdded,
    Manual,
}
