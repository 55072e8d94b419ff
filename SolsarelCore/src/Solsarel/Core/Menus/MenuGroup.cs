/*
 * Keeps its entries in a DynamicData source list exposed read-only as GroupEntries, so views and
 * MenuContributionComposer see the same live contents. The edit methods here are the only way to
 * change that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using ReactiveUI;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A named group of menu entries (commands, menus, other groups), shown together under an
    /// optional title.
    /// </summary>
    public class MenuGroup : ReactiveObject, IMenuEntry
    {
        private readonly SourceList<IMenuEntry> entries_ = new SourceList<IMenuEntry>();
        private string title_;
        /// <summary>
        /// Starts enabled, unlike Menu. The Title begins as the group name and can be changed,
        /// while GroupName stays fixed for lookups.
        /// </summary>
        private bool enabled_ = true;

        public MenuGroup(string groupName)
        {
            GroupName = groupName;
            title_ = groupName;
        }

        public string GroupName { get; }

        public IObservableList<IMenuEntry> GroupEntries => entries_;

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public bool Enabled
        {
            get => enabled_;
            set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public string Tooltip => null;

        public string TooltipDetails => null;

        public string IconKey => null;

        public double TitleMinWidth => 0.0;

        public void AddMenuItem(IMenuEntry entry)
        {
            // Unlike AppendMenuEntries, this method makes no duplicate check.
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            entries_.Add(entry);
        }

        public void InsertMenuItem(int index, IMenuEntry entry)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            // The index is clamped into 0..Count: with four entries, -3 inserts first and 10
            // appends.
            entries_.Insert(Math.Max(0, Math.Min(index, entries_.Count)), entry);
        }

        public bool RemoveMenuItem(IMenuEntry entry)
        {
            // False when the entry is not in the group; the composer's RemoveGroup uses that to
            // move on to the next place.
            return entries_.Remove(entry);
        }

        /// <summary>
        /// Adds the entries at the end, skipping null ones and those already in the group.
        /// </summary>
        public void AppendMenuEntries(IEnumerable<IMenuEntry> entries)
        {
            if (entries == null) { return; }
            foreach (var entry in entries)
            {
                // The Contains check also sees entries added earlier in this loop, so an entry
                // repeated in the input is added once; each check scans the whole list.
                if (entry != null && !entries_.Items.Contains(entry))
                {
                    entries_.Add(entry);
                }
            }
        }

        public void RemoveMenuEntries(IEnumerable<IMenuEntry> entries)
        {
            // Null input is ignored, and entries not in the group are passed over.
            if (entries == null) { return; }
            foreach (var entry in entries)
            {
                entries_.Remove(entry);
            }
        }
    }
}
