/*
 * Reads technology-selection settings from program comment lines. Each line that yields a
 * key/value pair is matched against the upper-case key constants, and its value fills one property
 * of a single instance. That instance is returned only if the required fields were found. Matching
 * and the stored text values are both upper case.
 */
namespace Solsarel.Tech.Plasma
{
	using Solsarel.Core;
	using System.Collections.Generic;

	public class PlasmaEntryReference
	{
		/// <summary>
		/// Each key is upper-cased once so that it matches the upper-cased keys parsed from
		/// comments, which makes key matching case-insensitive.
		/// </summary>
		public static readonly string PLASMA_KEY = "Plasma".ToUpperInvariant();
		public static readonly string MATERIAL_KEY = "Material".ToUpperInvariant();
		public static readonly string PROCESS_KEY = "Process".ToUpperInvariant();
		public static readonly string CONSUMABLE_GROUP_KEY = "Consumables".ToUpperInvariant();
		public static readonly string QUALITY_KEY = "Quality".ToUpperInvariant();
		public static readonly string THICKNESS_KEY = "Thickness".ToUpperInvariant();

		/// <summary>
		/// Take an IEnumerable of strings (generally in the comment lines found in a program) and parse them for
		/// the entry reference keys that indicate a desired set of technology state.
		/// </summary>
		public static PlasmaEntryReference ParseFromComments(IEnumerable<string> programComments, char[] assignmentOps)
		{
			// These start values mean "not set": null strings, a thickness that can never pass the
			// positive check below, and a quality of -1.
			var picked = new PlasmaEntryReference(null, null, null, null, double.MinValue, -1);
			// Keys may repeat across comments, and a later line overwrites an earlier one.
			foreach (var comment in programComments)
			{
				var parsed = comment.ParseForKvp(assignmentOps);
				if (parsed.HasValue)
				{
					var key = parsed.Value.Key.ToUpperInvariant();
					var value = parsed.Value.Value.ToUpperInvariant();

					if (key == PLASMA_KEY)
					{
						picked.PlasmaName = value;
					}
					else if (key == MATERIAL_KEY)
					{
						picked.Material = value;
					}
					else if (key == CONSUMABLE_GROUP_KEY)
					{
						picked.ConsumableGroupAlias = value;
					}
					else if (key == THICKNESS_KEY)
					{
						// The parse uses the current culture. An unparseable thickness keeps the
						// start value, so the method later returns null.
						if (double.TryParse(value, out var thickness))
						{
							picked.Thickness = thickness;
						}
					}
					else if (key == QUALITY_KEY)
					{
						// An unparseable quality keeps -1. Quality is not required.
						if (int.TryParse(value, out var quality))
						{
							picked.Quality = quality;
						}
					}
					else if (key == PROCESS_KEY)
					{
						picked.Process = value;
					}
				}
			}

			// Only material, a positive thickness and a consumable group are required. With '='
			// among assignmentOps, the lines "Material=Steel", "Thickness=0.25" and
			// "Consumables=a" give an entry with Material "STEEL" and group "A", while PlasmaName
			// and Process stay null and Quality stays -1. A NaN thickness also fails here.
			if (string.IsNullOrEmpty(picked.Material) || !(picked.Thickness > 0.0) || string.IsNullOrEmpty(picked.ConsumableGroupAlias))
			{
				return null;
			}

			return picked;
		}

		public string PlasmaName { get; private set; }
		public string ConsumableGroupAlias { get; private set; }
		public string Material { get; private set; }
		public string Process { get; private set; }
		public double Thickness { get; private set; }
		public int Quality { get; private set; }

		/// <summary>
		/// The parameters run name, group, process, material, which differs from the property
		/// order.
		/// </summary>
		public PlasmaEntryReference(string plasmaName, string consumableGroup, string process, string material, double thickness, int quality)
		{
			PlasmaName = plasmaName;
			ConsumableGroupAlias = consumableGroup;
			Process = process;
			Material = material;
			Thickness = thickness;
			Quality = quality;
		}
	}
}
