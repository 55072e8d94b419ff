/*
 * Persisted, machine-scoped setting that holds the tool offset table. It reports edits inside the
 * collection as property changes on Offsets, so observers of the property also see item changes.
 */
namespace Solsarel.Mint.Settings;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using ReactiveUI;

/// <summary>
/// Persists the machine tool offset table.
/// </summary>
public class ToolTableSettings : SettingsObject
{
    private ObservableCollection<ToolOffset> offsets_ = null!;

    public ObservableCollection<ToolOffset> Offsets
    {
        get => offsets_;
        // The handler moves from the old collection to the new one; assigning the same instance
        // removes it and adds it again, so it stays attached exactly once.
        set
        {
            var current = offsets_;
            this.RaiseAndSetIfChanged(ref offsets_, value);
            if (current != null)
            {
                current.CollectionChanged -= Offsets_CollectionChanged;
            }
            if (offsets_ != null)
            {
                offsets_.CollectionChanged += Offsets_CollectionChanged;
            }
        }
    }

    private void Offsets_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        this.RaisePropertyChanged(nameof(Offsets));
    }

    public ToolTableSettings()
    {
        Version = 2;
        PersistanceType = SettingPersistanceType.Persistant;
        Type = SettingsType.Machine;
        Category = "machine";
        Name = "tooloffsets";

        // Assigned through the setter so the collection-change handler is attached from the start.
        Offsets = [];
    }
}
