namespace Solsarel.Cnc.Cam.Wizards
{
	/// <summary>
	/// A translatable axis menu option for the one-axis probing wizard.
	/// </summary>
	public sealed class SingleProbeAxisChoice
	{
		public SingleProbeAxisChoice(string displayName, string axisWord, string diagramKey)
		{
			DisplayName = displayName;
			AxisWord = axisWord;
			DiagramKey = diagramKey;
		}

		public string DisplayName { get; }
		public string AxisWord { get; }
		public string DiagramKey { get; }

		/// <summary>
		/// A combo box that shows this object directly displays the name from here.
		/// </summary>
		public override string ToString()
		{
			return DisplayName;
		}
	}
}
