/*
 * Maintains two name lists for a picker: Assigned, and Available, which holds the candidate set
 * minus every assigned name, compared ignoring case. SetCandidates and SetAssigned replace the
 * inputs from outside, and the Add and Remove commands move the currently selected name between
 * the lists. All four end by recomputing Available, but only the two commands raise
 * AssignedChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    // Shared Available/Assigned name bin with Add/Remove. Assigned is mutated
    // wholesale by SetAssigned.
    public class LinkSelectionVm : ReactiveObject
    {
        private List<string> candidates_ = new List<string>();
        private object selectedAvailable_;
        private object selectedAssigned_;

        public LinkSelectionVm()
        {
            Add = ReactiveCommand.Create(() =>
            {
                // A selection that is not a string, or is blank, leaves both lists alone and
                // raises no event.
                string pick = SelectedAvailable as string;
                if (string.IsNullOrWhiteSpace(pick))
                {
                    return;
                }

                // A name already assigned, matched ignoring case, is not added twice, though
                // AssignedChanged still fires.
                if (!Assigned.Contains(pick, StringComparer.OrdinalIgnoreCase))
                {
                    Assigned.Add(pick);
                }

                Recompute();
                AssignedChanged?.Invoke();
            });
            Remove = ReactiveCommand.Create(() =>
            {
                string pick = SelectedAssigned as string;
                if (string.IsNullOrWhiteSpace(pick))
                {
                    return;
                }

                // Removes the first entry equal to the pick ignoring case, so "abc" removes "ABC".
                string found = Assigned.FirstOrDefault(a => string.Equals(a, pick, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    Assigned.Remove(found);
                }

                Recompute();
                AssignedChanged?.Invoke();
            });
        }

        public event Action AssignedChanged;

        public ObservableCollection<string> Available { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> Assigned { get; } = new ObservableCollection<string>();

        public object SelectedAvailable
        {
            get => selectedAvailable_;
            set => this.RaiseAndSetIfChanged(ref selectedAvailable_, value);
        }

        public object SelectedAssigned
        {
            get => selectedAssigned_;
            set => this.RaiseAndSetIfChanged(ref selectedAssigned_, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Add { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Remove { get; }

        public void SetCandidates(IEnumerable<string> candidates)
        {
            // Blank names are dropped, and duplicates that differ only in case collapse to the
            // first one seen.
            candidates_ = (candidates ?? Enumerable.Empty<string>()).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Recompute();
        }

        public void SetAssigned(IEnumerable<string> assigned)
        {
            // Replaces the list without removing duplicates and without raising AssignedChanged.
            Assigned.Clear();
            foreach (string a in (assigned ?? Enumerable.Empty<string>()).Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                Assigned.Add(a);
            }

            Recompute();
        }

        private void Recompute()
        {
            // Example: candidates [b, A, c] with Assigned [B] give Available [A, c], sorted
            // ignoring case.
            var assignedSet = new HashSet<string>(Assigned, StringComparer.OrdinalIgnoreCase);
            Available.Clear();
            foreach (string c in candidates_.Where(c => !assignedSet.Contains(c)).OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
            {
                Available.Add(c);
            }
        }
    }
}
