/*
 * Refines a request asynchronously, reporting partial text through onDelta and returning a
 * RefineResult.
 */
namespace QuavaLia.Core.Abstractions;

public enum RefineTask { Dictate, Translate }

public interface IRefineService
{
    Task<RefineResult> RefineAsync(RefineRequest request, Action<string> onDelta, CancellationToken ct = default);
}
