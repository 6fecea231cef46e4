using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// Base for the WPF page view models. Captures the UI dispatcher at birth so work raised on other
/// threads can be marshalled back before touching bound state.
/// </summary>
public abstract class PageViewModel : ObservableObject
{
    private readonly Dispatcher _ui = Dispatcher.CurrentDispatcher;

    /// <summary>Runs on the UI dispatcher.</summary>
    protected void Post(Action action)
    {
        if (_ui.CheckAccess()) action();
        else _ui.BeginInvoke(action);
    }

    /// <summary>
    /// Makes <paramref name="target"/> mirror <paramref name="source"/> with as few events as
    /// possible: rows no longer present are removed, rows already at their final place are left
    /// alone, existing rows move and only new rows are inserted.
    /// </summary>
    protected static void Sync<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
        where T : class
    {
        var keep = new HashSet<T>(source, ReferenceEqualityComparer.Instance);
        for (var i = target.Count - 1; i >= 0; i--)
            if (!keep.Contains(target[i]))
                target.RemoveAt(i);
        for (var i = 0; i < source.Count; i++)
        {
            if (i < target.Count && ReferenceEquals(target[i], source[i])) continue;
            var from = -1;
            for (var j = i + 1; j < target.Count; j++)
                if (ReferenceEquals(target[j], source[i])) { from = j; break; }
            if (from >= 0) target.Move(from, i);
            else target.Insert(i, source[i]);
        }
    }

    /// <summary>
    /// Keeps the instance already in the UI wherever a fresh rebuild yields an equal row, so a
    /// changed collection costs an in-place reorder instead of a rebuild. New and removed rows
    /// pass through unchanged.
    /// </summary>
    protected static List<T> Reuse<T>(IEnumerable<T> fresh, IEnumerable<T> previous, Func<T, object> key)
        where T : class
    {
        var old = new Dictionary<object, T>();
        foreach (var p in previous) old.TryAdd(key(p), p);
        return fresh.Select(f => old.TryGetValue(key(f), out var p) ? p : f).ToList();
    }
}
