namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// What became of a command chord pressed on the keyboard: the chord, the command, the action
    /// text and the result text shown to the operator.
    /// </summary>
    public class KeyboardCommandFeedback
    {
        public KeyChord Chord { get; }

        public string CommandId { get; }

        public string ActionText { get; }

        public string ResultText { get; }

        public KeyboardCommandFeedbackKind Kind { get; }

        public KeyboardCommandFeedback(KeyChord chord, string commandId, string actionText, string resultText, KeyboardCommandFeedbackKind kind)
        {
            Chord = chord;
            CommandId = commandId;
            ActionText = actionText;
            ResultText = resultText;
            Kind = kind;
        }
    }
}
