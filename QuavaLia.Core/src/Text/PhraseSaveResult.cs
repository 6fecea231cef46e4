/*
 * Outcomes of saving a phrase: success, or why it was refused.
 */
namespace QuavaLia.Core.Text;

public enum PhraseSaveResult
{
    Ok,
    Empty,
    TooLong,
    Duplicate,
    Full
}
