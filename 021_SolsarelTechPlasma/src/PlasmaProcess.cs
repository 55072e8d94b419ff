/*
 * Holds a plasma process as an id, a revision, a name and an index, and is serialized through
 * PlasmaProcessJsonConverter. Its three comparisons get stricter in steps: CouldCollide, then
 * IsUniqueMatch, then Equals.
 */
namespace Solsarel.Tech.Plasma
{
	using Solsarel.Core;
	using Newtonsoft.Json;

	[JsonConverter(typeof(PlasmaProcessJsonConverter))]
	public class PlasmaProcess : PlasmaTechEntityBase<PlasmaProcess>
	{
		public string Name { get; }
		public int ProcessIndex { get; }

		public PlasmaProcess(int id, int revision, string name, int processIndex)
			: base(id, revision)
		{
			Name = name;
			ProcessIndex = processIndex;
		}

		public PlasmaProcess(PlasmaProcess other)
			: this(other.Id, other.Revision, other.Name, other.ProcessIndex)
		{ }

		/// <summary>
		/// Id -1 and ProcessIndex 0 mark a process that has not been saved yet.
		/// </summary>
		public PlasmaProcess()
			: base(-1, 0)
		{
			Name = "New Plasma Process";
		}

		/// <summary>
		/// Keeps the revision, but sets the index to the given value and builds the name from that
		/// same index.
		/// </summary>
		public override PlasmaProcess GetUniqueCopy(int id, int index)
		{
			return new PlasmaProcess(id, Revision, Name.CreateOrUpdateStringWithIndex(index), index);
		}

		public override PlasmaProcess GetCopyWithNewId(int id)
		{
			return new PlasmaProcess(id, Revision, Name, ProcessIndex);
		}

		/// <summary>
		/// The id is ignored here. A loose name match or a shared index is enough to count as a
		/// possible collision.
		/// </summary>
		public override bool CouldCollide(PlasmaProcess other)
		{
			return Name.EitherContainsLowerInvariant(other.Name) || ProcessIndex == other.ProcessIndex;
		}

		public override bool IsUniqueMatch(PlasmaProcess other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// A match on any one of id, name (ignoring case and whitespace) or index counts.
			return Id == other.Id || Name.CompareLowerNoWhitespace(other.Name) || ProcessIndex == other.ProcessIndex;
		}

		public override bool Equals(PlasmaProcess other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// All four fields must agree, and the name is compared ignoring case and whitespace.
			return Id == other.Id &&
				Revision == other.Revision &&
				Name.CompareLowerNoWhitespace(other.Name) &&
				ProcessIndex == other.ProcessIndex;
		}
	}
}
