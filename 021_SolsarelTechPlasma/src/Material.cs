/*
 * Defines the Material entity: an id and revision held by its base, a name, an abbreviation and a
 * repository of MaterialGauge entries, with Newtonsoft.Json sent to MaterialJsonConverter through
 * the class attribute. Three string constants hold default gauge tables as JSON arrays of objects
 * with Id, Name and Thickness, one table per material named in their summaries. The constructors
 * and copy methods differ in how they treat the gauge table: the copy constructor rebuilds it,
 * GetUniqueCopy starts it empty, and GetCopyWithNewId shares it. CouldCollide tests name
 * containment, IsUniqueMatch any one matching key, and Equals every field but the gauge table.
 */
using Solsarel.Core;
using Solsarel.Core.Unique;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Uniquely identifies the Material that make up a three dimensional space
    /// </summary>
    [JsonConverter(typeof(MaterialJsonConverter))]
    public sealed class Material : PlasmaTechEntityBase<Material>
    {
        /// <summary>
        /// Ferrous Surface Gauge Data
        /// </summary>
        public const string DEFAULT_MS_GAUGE_TABLE = @"[
        {
          ""Id"": 1,
          ""Name"": ""3/16"",
          ""Thickness"": 0.1875
        },
        {
          ""Id"": 2,
          ""Name"": ""10 Ga"",
          ""Thickness"": 0.1345
        },
        {
          ""Id"": 3,
          ""Name"": ""11 Ga"",
          ""Thickness"": 0.1196
        },
        {
          ""Id"": 4,
          ""Name"": ""12 Ga"",
          ""Thickness"": 0.1046
        },
        {
          ""Id"": 5,
          ""Name"": ""13 Ga"",
          ""Thickness"": 0.0897
        },
        {
          ""Id"": 6,
          ""Name"": ""14 Ga"",
          ""Thickness"": 0.0747
        },
        {
          ""Id"": 7,
          ""Name"": ""15 Ga"",
          ""Thickness"": 0.0673
        },
        {
          ""Id"": 8,
          ""Name"": ""16 Ga"",
          ""Thickness"": 0.0598
        },
        {
          ""Id"": 9,
          ""Name"": ""17 Ga"",
          ""Thickness"": 0.0538
        },
        {
          ""Id"": 10,
          ""Name"": ""18 Ga"",
          ""Thickness"": 0.0478
        },
        {
          ""Id"": 11,
          ""Name"": ""19 Ga"",
          ""Thickness"": 0.0418
        },
        {
          ""Id"": 12,
          ""Name"": ""20 Ga"",
          ""Thickness"": 0.0359
        },
        {
          ""Id"": 13,
          ""Name"": ""21 Ga"",
          ""Thickness"": 0.0329
        },
        {
          ""Id"": 14,
          ""Name"": ""22 Ga"",
          ""Thickness"": 0.0299
        },
        {
          ""Id"": 15,
          ""Name"": ""23 Ga"",
          ""Thickness"": 0.0269
        },
        {
          ""Id"": 16,
          ""Name"": ""1/4"",
          ""Thickness"": 0.25
        },
        {
          ""Id"": 17,
          ""Name"": ""3/8"",
          ""Thickness"": 0.375
        },
        {
          ""Id"": 18,
          ""Name"": ""1/2"",
          ""Thickness"": 0.5
        },
        {
          ""Id"": 19,
          ""Name"": ""5/8"",
          ""Thickness"": 0.625
        },
        {
          ""Id"": 20,
          ""Name"": ""3/4"",
          ""Thickness"": 0.75
        },
        {
          ""Id"": 21,
          ""Name"": ""7/8"",
          ""Thickness"": 0.875
        },
        {
          ""Id"": 22,
          ""Name"": ""24 Ga"",
          ""Thickness"": 0.0239
        },
        {
          ""Id"": 23,
          ""Name"": ""25 Ga"",
          ""Thickness"": 0.0209
        },
        {
          ""Id"": 24,
          ""Name"": ""26 Ga"",
          ""Thickness"": 0.0179
        },
        {
          ""Id"": 25,
          ""Name"": ""27 Ga"",
          ""Thickness"": 0.0164
        },
        {
          ""Id"": 26,
          ""Name"": ""28 Ga"",
          ""Thickness"": 0.0149
        },
        {
          ""Id"": 27,
          ""Name"": ""29 Ga"",
          ""Thickness"": 0.0135
        },
        {
          ""Id"": 28,
          ""Name"": ""30 Ga"",
          ""Thickness"": 0.012
        },
        {
          ""Id"": 29,
          ""Name"": ""31 Ga"",
          ""Thickness"": 0.0105
        },
        {
          ""Id"": 30,
          ""Name"": ""32 Ga"",
          ""Thickness"": 0.0097
        },
        {
          ""Id"": 31,
          ""Name"": ""33 Ga"",
          ""Thickness"": 0.009
        },
        {
          ""Id"": 32,
          ""Name"": ""34 Ga"",
          ""Thickness"": 0.0082
        },
        {
          ""Id"": 33,
          ""Name"": ""35 Ga"",
          ""Thickness"": 0.0075
        },
        {
          ""Id"": 34,
          ""Name"": ""36 Ga"",
          ""Thickness"": 0.0067
        },
        {
          ""Id"": 35,
          ""Name"": ""1"",
          ""Thickness"": 1.0
        },
        {
          ""Id"": 36,
          ""Name"": ""1 1/4"",
          ""Thickness"": 1.25
        },
        {
          ""Id"": 37,
          ""Name"": ""1 1/2"",
          ""Thickness"": 1.5
        },
        {
          ""Id"": 38,
          ""Name"": ""1 1/8"",
          ""Thickness"": 1.125
        },
        {
          ""Id"": 39,
          ""Name"": ""1 3/8"",
          ""Thickness"": 1.375
        },
        {
          ""Id"": 40,
          ""Name"": ""3 Ga"",
          ""Thickness"": 0.2391
        },
        {
          ""Id"": 41,
          ""Name"": ""4 Ga"",
          ""Thickness"": 0.2242
        },
        {
          ""Id"": 42,
          ""Name"": ""5 Ga"",
          ""Thickness"": 0.2092
        },
        {
          ""Id"": 43,
          ""Name"": ""7 Ga"",
          ""Thickness"": 0.1793
        },
        {
          ""Id"": 44,
          ""Name"": ""6 Ga"",
          ""Thickness"": 0.1943
        },
        {
          ""Id"": 45,
          ""Name"": ""8 Ga"",
          ""Thickness"": 0.1644
        },
        {
          ""Id"": 46,
          ""Name"": ""9 Ga"",
          ""Thickness"": 0.1495
        },
        {
          ""Id"": 47,
          ""Name"": ""37 Ga"",
          ""Thickness"": 0.0064
        },
        {
          ""Id"": 48,
          ""Name"": ""38 Ga"",
          ""Thickness"": 0.006
        }
      ]";

        /// <summary>
        /// 304 Stainless Steel Surface Gauge Data
        /// </summary>
        public const string DEFAULT_SS_GAUGE_TABLE = @"[
        {
          ""Id"": 1,
          ""Name"": ""3/16"",
          ""Thickness"": 0.1875
        },
        {
          ""Id"": 2,
          ""Name"": ""1/4"",
          ""Thickness"": 0.25
        },
        {
          ""Id"": 3,
          ""Name"": ""3/8"",
          ""Thickness"": 0.375
        },
        {
          ""Id"": 4,
          ""Name"": ""1/2"",
          ""Thickness"": 0.5
        },
        {
          ""Id"": 5,
          ""Name"": ""5/8"",
          ""Thickness"": 0.625
        },
        {
          ""Id"": 6,
          ""Name"": ""3/4"",
          ""Thickness"": 0.75
        },
        {
          ""Id"": 7,
          ""Name"": ""7/8"",
          ""Thickness"": 0.875
        },
        {
          ""Id"": 8,
          ""Name"": ""1"",
          ""Thickness"": 1.0
        },
        {
          ""Id"": 9,
          ""Name"": ""1 1/8"",
          ""Thickness"": 1.125
        },
        {
          ""Id"": 10,
          ""Name"": ""1 1/4"",
          ""Thickness"": 1.25
        },
        {
          ""Id"": 11,
          ""Name"": ""1 3/8"",
          ""Thickness"": 1.375
        },
        {
          ""Id"": 12,
          ""Name"": ""1 1/2"",
          ""Thickness"": 1.5
        },
        {
          ""Id"": 13,
          ""Name"": ""8 Ga"",
          ""Thickness"": 0.1719
        },
        {
          ""Id"": 14,
          ""Name"": ""10 Ga"",
          ""Thickness"": 0.1406
        },
        {
          ""Id"": 15,
          ""Name"": ""11 Ga"",
          ""Thickness"": 0.125
        },
        {
          ""Id"": 16,
          ""Name"": ""12 Ga"",
          ""Thickness"": 0.1094
        },
        {
          ""Id"": 17,
          ""Name"": ""13 Ga"",
          ""Thickness"": 0.094
        },
        {
          ""Id"": 18,
          ""Name"": ""14 Ga"",
          ""Thickness"": 0.0781
        },
        {
          ""Id"": 19,
          ""Name"": ""16 Ga"",
          ""Thickness"": 0.0625
        },
        {
          ""Id"": 20,
          ""Name"": ""18 Ga"",
          ""Thickness"": 0.05
        },
        {
          ""Id"": 21,
          ""Name"": ""20 Ga"",
          ""Thickness"": 0.0375
        },
        {
          ""Id"": 22,
          ""Name"": ""22 Ga"",
          ""Thickness"": 0.031
        },
        {
          ""Id"": 23,
          ""Name"": ""24 Ga"",
          ""Thickness"": 0.025
        },
        {
          ""Id"": 24,
          ""Name"": ""26 Ga"",
          ""Thickness"": 0.019
        },
        {
          ""Id"": 25,
          ""Name"": ""28 Ga"",
          ""Thickness"": 0.016
        },
        {
          ""Id"": 26,
          ""Name"": ""9 Ga"",
          ""Thickness"": 0.1563
        },
        {
          ""Id"": 27,
          ""Name"": ""15 Ga"",
          ""Thickness"": 0.07
        },
        {
          ""Id"": 28,
          ""Name"": ""17 Ga"",
          ""Thickness"": 0.056
        },
        {
          ""Id"": 29,
          ""Name"": ""19 Ga"",
          ""Thickness"": 0.044
        },
        {
          ""Id"": 30,
          ""Name"": ""21 Ga"",
          ""Thickness"": 0.034
        },
        {
          ""Id"": 31,
          ""Name"": ""23 Ga"",
          ""Thickness"": 0.028
        },
        {
          ""Id"": 32,
          ""Name"": ""25 Ga"",
          ""Thickness"": 0.022
        },
        {
          ""Id"": 33,
          ""Name"": ""27 Ga"",
          ""Thickness"": 0.017
        },
        {
          ""Id"": 34,
          ""Name"": ""29 Ga"",
          ""Thickness"": 0.014
        },
        {
          ""Id"": 35,
          ""Name"": ""30 Ga"",
          ""Thickness"": 0.013
        },
        {
          ""Id"": 36,
          ""Name"": ""31 Ga"",
          ""Thickness"": 0.011
        }
      ]";

        /// <summary>
        /// 5052 Aluminum Surface Gauge Data
        /// </summary>
        public const string DEFAULT_AL_GAUGE_TABLE = @"[
        {
          ""Id"": 1,
          ""Name"": ""10 Ga"",
          ""Thickness"": 0.1019
        },
        {
          ""Id"": 2,
          ""Name"": ""11 Ga"",
          ""Thickness"": 0.0907
        },
        {
          ""Id"": 3,
          ""Name"": ""12 Ga"",
          ""Thickness"": 0.0808
        },
        {
          ""Id"": 4,
          ""Name"": ""13 Ga"",
          ""Thickness"": 0.072
        },
        {
          ""Id"": 5,
          ""Name"": ""14 Ga"",
          ""Thickness"": 0.0641
        },
        {
          ""Id"": 6,
          ""Name"": ""15 Ga"",
          ""Thickness"": 0.057
        },
        {
          ""Id"": 7,
          ""Name"": ""16 Ga"",
          ""Thickness"": 0.0508
        },
        {
          ""Id"": 8,
          ""Name"": ""17 Ga"",
          ""Thickness"": 0.045
        },
        {
          ""Id"": 9,
          ""Name"": ""18 Ga"",
          ""Thickness"": 0.0403
        },
        {
          ""Id"": 10,
          ""Name"": ""19 Ga"",
          ""Thickness"": 0.036
        },
        {
          ""Id"": 11,
          ""Name"": ""20 Ga"",
          ""Thickness"": 0.032
        },
        {
          ""Id"": 12,
          ""Name"": ""21 Ga"",
          ""Thickness"": 0.028
        },
        {
          ""Id"": 13,
          ""Name"": ""22 Ga"",
          ""Thickness"": 0.025
        },
        {
          ""Id"": 14,
          ""Name"": ""23 Ga"",
          ""Thickness"": 0.023
        },
        {
          ""Id"": 15,
          ""Name"": ""24 Ga"",
          ""Thickness"": 0.02
        },
        {
          ""Id"": 16,
          ""Name"": ""25 Ga"",
          ""Thickness"": 0.018
        },
        {
          ""Id"": 17,
          ""Name"": ""26 Ga"",
          ""Thickness"": 0.017
        },
        {
          ""Id"": 18,
          ""Name"": ""27 Ga"",
          ""Thickness"": 0.014
        },
        {
          ""Id"": 19,
          ""Name"": ""28 Ga"",
          ""Thickness"": 0.0126
        },
        {
          ""Id"": 20,
          ""Name"": ""29 Ga"",
          ""Thickness"": 0.0113
        },
        {
          ""Id"": 21,
          ""Name"": ""30 Ga"",
          ""Thickness"": 0.01
        },
        {
          ""Id"": 22,
          ""Name"": ""31 Ga"",
          ""Thickness"": 0.0089
        },
        {
          ""Id"": 23,
          ""Name"": ""3/16"",
          ""Thickness"": 0.1875
        },
        {
          ""Id"": 24,
          ""Name"": ""1/4"",
          ""Thickness"": 0.25
        },
        {
          ""Id"": 25,
          ""Name"": ""3/8"",
          ""Thickness"": 0.375
        },
        {
          ""Id"": 26,
          ""Name"": ""1/2"",
          ""Thickness"": 0.5
        },
        {
          ""Id"": 27,
          ""Name"": ""5/8"",
          ""Thickness"": 0.625
        },
        {
          ""Id"": 28,
          ""Name"": ""3/4"",
          ""Thickness"": 0.75
        },
        {
          ""Id"": 29,
          ""Name"": ""7/8"",
          ""Thickness"": 0.875
        },
        {
          ""Id"": 30,
          ""Name"": ""1"",
          ""Thickness"": 1.0
        },
        {
          ""Id"": 31,
          ""Name"": ""1 1/8"",
          ""Thickness"": 1.125
        },
        {
          ""Id"": 32,
          ""Name"": ""1 1/4"",
          ""Thickness"": 1.25
        },
        {
          ""Id"": 33,
          ""Name"": ""1 3/8"",
          ""Thickness"": 1.375
        },
        {
          ""Id"": 34,
          ""Name"": ""1 1/2"",
          ""Thickness"": 1.5
        },
        {
          ""Id"": 35,
          ""Name"": ""9 Ga"",
          ""Thickness"": 0.1144
        },
        {
          ""Id"": 36,
          ""Name"": ""8 Ga"",
          ""Thickness"": 0.1285
        },
        {
          ""Id"": 37,
          ""Name"": ""7 Ga"",
          ""Thickness"": 0.1443
        },
        {
          ""Id"": 38,
          ""Name"": ""6 Ga"",
          ""Thickness"": 0.162
        }
      ]";

        /// <summary>
        /// Human Readable Name of the Spatial Item
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Short Name of the Spatial Item
        /// </summary>
        public string Abbreviation { get; }

        /// <summary>
        /// The property cannot be reassigned, but the repository it points to can still be changed
        /// through AddOrUpdate, as the copy constructor does. It is null after the parameterless
        /// constructor, and the main constructor stores whatever it is given, null included.
        /// </summary>
        public IUniqueEntityRepository<MaterialGauge> GaugeTable { get; }

        /// <summary>
        /// Create a Spatial Item with all values
        /// </summary>
        /// <param name="id">Id to assign to Material to distinguish from other Spatial Items</param>
        /// <param name="revision"></param>
        /// <param name="name">Plain Text Name for Spatial Item</param>
        /// <param name="abbreviation">Plain Text, abbreviated version of Name (intended for table column display)</param>
        /// <param name="gaugeTable"></param>
        public Material(int id, int revision, string name, string abbreviation, IUniqueEntityRepository<MaterialGauge> gaugeTable) : base(id, revision)
        {
            // Values are stored exactly as passed, with no null or blank checks, so later uses of
            // Name and Abbreviation have to allow for null.
            Name = name;
            // A blank abbreviation makes IsUniqueMatch skip its abbreviation test, but Equals
            // still compares it.
            Abbreviation = abbreviation;
            // The reference is kept, not copied: the caller's repository becomes this material's
            // gauge table, so later edits made through either reference show in both.
            GaugeTable = gaugeTable;
        }

        /// <summary>
        /// Builds a copy with its own gauge table: identity, name and abbreviation come from other,
        /// and the table starts as a new in-memory repository that the body fills. other and its
        /// GaugeTable must not be null, because both are read without a check.
        /// </summary>
        public Material(Material other) : this(other.Id, other.Revision, other.Name, other.Abbreviation, new InMemoryUniqueEntityRepository<MaterialGauge>())
        {
            // When the source table is empty, the loop is skipped and the copy keeps its new,
            // empty repository.
            if (other.GaugeTable.Count > 0)
            {
                // Enumerates the source gauges and adds them to this copy's own repository, not to
                // other's.
                foreach (MaterialGauge gauge in other.GaugeTable.Entities.Items)
                {
                    // Each entry is a new MaterialGauge made from the source gauge, so the two
                    // materials never hold the same gauge objects. The id that AddOrUpdate returns
                    // is ignored.
                    GaugeTable.AddOrUpdate(new MaterialGauge(gauge));
                }
            }
        }

        /// <summary>
        /// A placeholder made without the main constructor, with Id -1 and Revision 0 passed
        /// straight to the base.
        /// </summary>
        public Material() : base(-1, 0)
        {
            // Only Name gets a value, so Abbreviation and GaugeTable stay null. Code using this
            // instance, including the copy constructor, which reads GaugeTable.Count, has to allow
            // for that.
            Name = "New Material";
        }

        /// <summary>
        /// Produces a copy under the given id that keeps Revision. Name and Abbreviation are passed
        /// through CreateOrUpdateStringWithIndex with index, so index changes only these strings
        /// and never the id.
        /// </summary>
        public override Material GetUniqueCopy(int id, int index)
        {
            // A null Abbreviation stays null through the ?. operator, while Name is always passed
            // to the extension. The gauge table is a new, empty repository, so this material's
            // gauges are not carried into the copy.
            return new Material(id, Revision, Name.CreateOrUpdateStringWithIndex(index), Abbreviation?.CreateOrUpdateStringWithIndex(index), new InMemoryUniqueEntityRepository<MaterialGauge>());
        }

        /// <summary>
        /// Keeps Revision, Name and Abbreviation unchanged and replaces only the id.
        /// </summary>
        public override Material GetCopyWithNewId(int id)
        {
            // GaugeTable is passed by reference, so the copy and this material share one
            // repository: a gauge added through either shows in both. The copy constructor instead
            // builds a separate table.
            return new Material(id, Revision, Name, Abbreviation, GaugeTable);
        }
        /// <summary>
        /// This method will return true if this entity name is contained in the other entity name or vice-versa. Upper/lower is irrelevant.
        /// </summary>
        /// <param name="other">Material to test against</param>
        /// <returns>bool</returns>
        public override bool CouldCollide(Material other)
        {
            // other must not be null, because other.Name is read without the null guard that
            // IsUniqueMatch and Equals have. Following the summary, a Name of "Steel" collides
            // with "Mild Steel" whichever of the two is the receiver.
            return Name.EitherContainsLowerInvariant(other.Name);
        }

        /// <summary>
        /// Matches on any one shared key and ignores Revision, so two revisions of one material
        /// match. Example: Id 3 named "Mild Steel" and Id 8 named "mild steel" match on Name even
        /// though their ids differ.
        /// </summary>
        public override bool IsUniqueMatch(Material other)
        {
            // A null other never matches.
            if (other is null) return false;
            // An instance always matches itself, before any field is read.
            if (ReferenceEquals(this, other)) return true;
            // Any one match counts: the same Id, or the same Name, or the same Abbreviation,
            // compared ignoring case and whitespace; a blank abbreviation matches none. This is
            // looser than Equals.
            return (Id == other.Id) ||
                   (Name.CompareLowerNoWhitespace(other.Name)) ||
                   (!string.IsNullOrWhiteSpace(Abbreviation) && Abbreviation.CompareLowerNoWhitespace(other.Abbreviation));
        }

        /// <summary>
        /// Strict equality: Id, Revision, Name and Abbreviation must all agree, and the two strings
        /// are compared through CompareLowerNoWhitespace. GaugeTable is not compared, so materials
        /// with different gauges can still be equal.
        /// </summary>
        public override bool Equals(Material other)
        {
            // A null other is never equal.
            if (other is null) return false;
            // The same reference is always equal, without reading any fields.
            if (ReferenceEquals(this, other)) return true;
            // Example: two instances with Id 4 and the same name and abbreviation, but with
            // Revision 1 and 2, are not equal here, though IsUniqueMatch accepts them through the
            // shared Id.
            return (Id == other.Id) &&
                   (Revision == other.Revision) &&
                   Name.CompareLowerNoWhitespace(other.Name) &&
                   Abbreviation.CompareLowerNoWhitespace(other.Abbreviation);
        }
    }
}
