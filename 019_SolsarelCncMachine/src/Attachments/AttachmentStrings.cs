namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// Type names for attachments; being string keys, a change here no longer matches previously
    /// stored values.
    /// </summary>
    public static class AttachmentStrings
    {
        public const string AttMarkingTypeStr = "Marking";
        public const string AttIndicationTypeStr = "Indication";
        public const string AttPlasmaTorchTypeStr = "PlasmaTorch";
    }
}
