/*
 * Two setting enums: cleanup modes for kinds of content, and polish styles.
 */
namespace QuavaLia.Core.Storage;

public enum CleanupMode
{
    Auto,
    Casual,
    Email,
    Code,
    Notes
}

public enum PolishStyle
{
    Everyday,
    Business,
    Mine
}
