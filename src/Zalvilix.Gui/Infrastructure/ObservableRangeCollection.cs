using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zalvilix.Gui.Infrastructure;

public sealed class ObservableRangeCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// Replaces every item and raises one Reset notification instead of one per item.
    /// </summary>
    public void Reset(IEnumerable<T> items)
    {
        var snapshot = items.ToList();
        Items.Clear();
        foreach (var item in snapshot)
        {
            Items.Add(item);
        }

        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
