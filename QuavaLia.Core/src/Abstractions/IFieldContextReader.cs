using System.Threading;
using System.Threading.Tasks;

namespace QuavaLia.Core.Abstractions;

/// <summary>
/// Focus-field reader (spec §8.7).
/// </summary>
public interface IFieldContextReader
{
    /// <summary>Read the focused field within <paramref name="timeout"/>, returning the <see cref="FieldContext"/>
    /// actually read (spec §10.1-3).</summary>
    Task<FieldContext> ReadAsync(System.TimeSpan timeout, CancellationToken ct = default);

    /// <summary>Is the current focus element editable? null = indeterminate.</summary>
    bool? IsFocusedEditable();
}
