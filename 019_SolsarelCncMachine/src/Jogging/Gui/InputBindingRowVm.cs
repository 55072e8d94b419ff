/*
 * Models one row of a key-binding list for the view: either a group header made by CreateHeader,
 * or a content row (binding or numeric) that shows a KeyChord and can change it. The row keeps its
 * own copy of the chord and exposes it to the view as ChordKeyCodes. SetChord and ClearChord also
 * pass the new chord to the callback given at construction, while ShowChord only changes what the
 * row displays. Each of these paths turns a null chord into KeyChord.Empty before storing it.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class InputBindingRowVm : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Callback that receives chords set through SetChord; header rows never get one, so it is
        /// invoked with a null-conditional call.
        /// </summary>
        private readonly Action<KeyChord> assignChord_;
        private KeyChord chord_;
        /// <summary>
        /// Shared list returned by ChordKeyCodes when there is no chord, so the view always gets a
        /// list instead of null.
        /// </summary>
        private static readonly IReadOnlyList<int> UnassignedChordKeys = new int[1];

        public string FamilyId { get; }
        public string FamilyTitle { get; }
        public string ActionTitle { get; }
        public string DetailText { get; }
        /// <summary>
        /// Content rows store string.Empty for a null detail, and header rows leave DetailText
        /// null; both cases give false here.
        /// </summary>
        public bool HasDetail => !string.IsNullOrWhiteSpace( DetailText );
        public bool AllowsChord { get; }
        public bool RequiresProtectedChord { get; }
        public InputBindingRowKind RowKind { get; }
        /// <summary>
        /// Set only by the private header constructor, which also sets RowKind to Header.
        /// </summary>
        public bool IsHeader { get; }
        public bool IsBinding => RowKind == InputBindingRowKind.Binding;
        public bool IsNumeric => RowKind == InputBindingRowKind.Numeric;
        public bool IsContent => IsBinding || IsNumeric;
        public Solsarel.Core.Gui.IntInputTextBoxVm NumericInput { get; set; }

        public KeyChord Chord
        {
            get { return chord_; }
            // ChordKeyCodes is computed from Chord, so its change notification is raised by hand
            // here; without it a bound view would keep showing the old keys.
            private set
            {
                this.RaiseAndSetIfChanged( ref chord_, value );
                this.RaisePropertyChanged( nameof( ChordKeyCodes ) );
            }
        }

        public IReadOnlyList<int> ChordKeyCodes => Chord == null || Chord.IsEmpty ? UnassignedChordKeys : Chord.KeyCodes;

        /// <summary>
        /// Convenience overload that always builds a Binding row.
        /// </summary>
        public InputBindingRowVm( string familyId,
                                  string familyTitle,
                                  string actionTitle,
                                  KeyChord chord,
                                  bool allowsChord,
                                  Action<KeyChord> assignChord,
                                  bool requiresProtectedChord = false,
                                  string detailText = null )
            : this( familyId, familyTitle, actionTitle, chord, InputBindingRowKind.Binding, allowsChord, assignChord, requiresProtectedChord, detailText )
        {
        }

        public string TeachTitle { get; } = "Teach";
        public string ClearTitle { get; } = "Clear";

        public InputBindingRowVm( string familyId,
                                  string familyTitle,
                                  string actionTitle,
                                  KeyChord chord,
                                  InputBindingRowKind rowKind,
                                  bool allowsChord,
                                  Action<KeyChord> assignChord,
                                  bool requiresProtectedChord = false,
                                  string detailText = null )
        {
            FamilyId = familyId;
            FamilyTitle = familyTitle;
            ActionTitle = actionTitle;
            DetailText = detailText ?? string.Empty;
            Chord = chord ?? KeyChord.Empty;
            RowKind = rowKind;
            AllowsChord = allowsChord;
            RequiresProtectedChord = requiresProtectedChord;
            assignChord_ = assignChord;
        }

        /// <summary>
        /// Header rows reuse the family title as ActionTitle, leave AllowsChord false and have no
        /// callback.
        /// </summary>
        private InputBindingRowVm( string familyId, string familyTitle )
        {
            FamilyId = familyId;
            FamilyTitle = familyTitle;
            ActionTitle = familyTitle;
            IsHeader = true;
            RowKind = InputBindingRowKind.Header;
            Chord = KeyChord.Empty;
        }

        public static InputBindingRowVm CreateHeader( string familyId, string familyTitle )
        {
            return new InputBindingRowVm( familyId, familyTitle );
        }

        /// <summary>
        /// Stores the chord first and then informs the owner, so the callback sees a row that
        /// already shows the new value.
        /// </summary>
        public void SetChord( KeyChord chord )
        {
            chord = chord ?? KeyChord.Empty;
            Chord = chord;
            assignChord_?.Invoke( chord );
        }

        /// <summary>
        /// Changes only the displayed chord; the callback is not invoked.
        /// </summary>
        public void ShowChord( KeyChord chord )
        {
            Chord = chord ?? KeyChord.Empty;
        }

        /// <summary>
        /// Goes through SetChord, so the callback receives KeyChord.Empty.
        /// </summary>
        public void ClearChord()
        {
            SetChord( KeyChord.Empty );
        }
    }
}
