/*
 * Shows help text grouped into named sections supplied by HelpContentProvider, with one section
 * selected at a time. The sections are read once in the constructor and the first key becomes the
 * initial selection. Changing SelectedSection re-raises the four content properties, and each of
 * them looks up the current section on demand.
 */
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

public sealed class HelpViewModel : ObservableObject
{
    private readonly IReadOnlyDictionary<string, HelpSectionContent> _sections;
    private string _selectedSection;

    public HelpViewModel(HelpContentProvider contentProvider)
    {
        _sections = contentProvider.GetSections();
        // If the provider returns no sections, FirstOrDefault yields null. Body, LinkLabel and
        // LinkUrl then return empty strings instead of failing.
        _selectedSection = _sections.Keys.FirstOrDefault()!;
    }

    /// <summary>
    /// A new array is built from the dictionary keys on every read.
    /// </summary>
    public IReadOnlyList<string> SectionNames => _sections.Keys.ToArray();

    public string SelectedSection
    {
        get => _selectedSection;
        set
        {
            // The dependent notifications fire only when SetProperty reports a change, so
            // re-selecting the same section raises nothing extra.
            if (SetProperty(ref _selectedSection, value))
            {
                RaisePropertyChanged(nameof(Body));
                RaisePropertyChanged(nameof(LinkLabel));
                RaisePropertyChanged(nameof(LinkUrl));
                RaisePropertyChanged(nameof(HasLink));
            }
        }
    }

    /// <summary>
    /// A null or unknown section name gives an empty string rather than throwing.
    /// </summary>
    public string Body => SelectedSection is null || !_sections.TryGetValue(SelectedSection, out var item) ? string.Empty : item.Body;

    public string LinkLabel => SelectedSection is null || !_sections.TryGetValue(SelectedSection, out var item) ? string.Empty : item.LinkLabel ?? string.Empty;

    public string LinkUrl => SelectedSection is null || !_sections.TryGetValue(SelectedSection, out var item) ? string.Empty : item.LinkUrl ?? string.Empty;

    /// <summary>
    /// A URL made only of whitespace counts as no link.
    /// </summary>
    public bool HasLink => !string.IsNullOrWhiteSpace(LinkUrl);
}
