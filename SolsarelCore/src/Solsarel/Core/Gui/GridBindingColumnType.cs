namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The kind of grid column a <see cref="GridBindingAttribute"/> asks for; Default lets the
    /// property type decide. ComboBox is another name of Selection.
    /// </summary>
    public enum GridBindingColumnType
    {
        Default,
        Boolean,
        Selection,
        ComboBox = Selection,
    }
}
