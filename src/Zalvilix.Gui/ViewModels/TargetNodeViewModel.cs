/*
 * One node of the target tree with a tri-state check. Setting a definite check pushes it down
 * through all descendants, and each ancestor then recomputes its state from its children.
 */
using Zalvilix.Gui.Infrastructure;

namespace Zalvilix.Gui.ViewModels;

public sealed class TargetNodeViewModel : ObservableObject
{
    private bool _isExpanded;
    private bool _isSelected;
    private bool? _isChecked = true;

    public TargetNodeViewModel(string fullPath, string itemType, long? sizeBytes, int addedOrder, TargetNodeViewModel? parent = null)
    {
        FullPath = Path.GetFullPath(fullPath);
        // Trailing separators are trimmed, so a folder path ending in a separator still gets its
        // last segment as Name. A root path yields an empty name and falls back to the full path
        // below.
        Name = Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (string.IsNullOrWhiteSpace(Name))
        {
            Name = FullPath;
        }

        ItemType = itemType;
        SizeBytes = sizeBytes;
        AddedOrder = addedOrder;
        Parent = parent;
    }

    public string Name { get; }

    public string ItemType { get; }

    public string FullPath { get; }

    public long? SizeBytes { get; }

    public int AddedOrder { get; }

    public TargetNodeViewModel? Parent { get; }

    public ObservableRangeCollection<TargetNodeViewModel> Children { get; } = [];

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            // Stops when the value is unchanged, which also ends the recursion between parent and
            // children.
            if (!SetProperty(ref _isChecked, value))
            {
                return;
            }

            // An indeterminate null is never pushed down; only true or false propagate to the
            // children.
            if (value.HasValue)
            {
                foreach (var child in Children)
                {
                    child.IsChecked = value.Value;
                }
            }

            Parent?.RefreshCheckStateFromChildren();
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public string DisplaySize => SizeBytes.HasValue
        ? $"{SizeBytes.Value:N0} B"
        : string.Empty;

    public IEnumerable<TargetNodeViewModel> Flatten()
    {
        yield return this;
        foreach (var child in Children.SelectMany(child => child.Flatten()))
        {
            yield return child;
        }
    }

    public void RefreshCheckStateFromChildren()
    {
        if (Children.Count == 0)
        {
            return;
        }

        var allChecked = Children.All(child => child.IsChecked is true);
        var noneChecked = Children.All(child => child.IsChecked is false);
        // Writes the field directly instead of going through the setter, so recomputing a parent
        // does not push its state back onto its children. For example, children that are true and
        // false give null; checking the second child then makes the parent true.
        _isChecked = allChecked ? true : noneChecked ? false : null;
        RaisePropertyChanged(nameof(IsChecked));
        Parent?.RefreshCheckStateFromChildren();
    }
}
