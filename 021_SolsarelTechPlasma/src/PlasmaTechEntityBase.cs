/*
 * Defines two entities built on PlasmaTechEntityBase. CutSetting is a set of getter-only cutting
 * parameters. CutSettingTable groups cut settings with a material, gases, a process, a length unit
 * and consumable groups. Both supply the copy, collision, unique-match and equality overrides that
 * the base class declares, and both attach their JSON converters through attributes. When a table
 * is copied, its repositories are rebuilt: each cut setting passes through the CutSetting copy
 * constructor, while consumable groups and the referenced material, gases and process are passed
 * on as the same objects.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Unique;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(CutSettingJsonConverter))]
    public sealed partial class CutSetting : PlasmaTechEntityBase<CutSetting>
    {
        /// <summary>
        /// Math.Pow(10, 6) gives 1,000,000. It is the second argument to every IsEqual comparison
        /// of doubles in CutSetting.
        /// </summary>
        public static readonly double CUT_EQUALITY_SCALED_VARIANCE = Math.Pow(10, 6);

        public double MaterialThickness { get; }
        public int Quality { get; }
        public double PierceHeight { get; }
        public double PierceDelay { get; }
        public double CutHeight { get; }
        public double CutFeed { get; }
        public double Voltage { get; }
        public double Kerf { get; }
        public double RapidHeight { get; }
        public double RPlane { get; }
        public double Current { get; }
        public string PlasmaPressure { get; }
        public string ShieldPressure { get; }

        public CutSetting(int id, int revision, double materialThickness, int quality,
            double pierceHeight, double pierceDelay, double cutHeight, double cutFeed,
            double voltage, double kerf, double rapidHeight, double rplane,
            double current, string plasmaPressure, string shieldPressure) :
            base(id, revision)
        {
            MaterialThickness = materialThickness;
            Quality = quality;
            PierceHeight = pierceHeight;
            PierceDelay = pierceDelay;
            CutHeight = cutHeight;
            CutFeed = cutFeed;
            Voltage = voltage;
            Kerf = kerf;
            RapidHeight = rapidHeight;
            RPlane = rplane;
            Current = current;
            PlasmaPressure = plasmaPressure;
            ShieldPressure = shieldPressure;
        }

        /// <summary>
        /// Gives Id -1 and revision 0, leaves every number at 0, and leaves both pressures null.
        /// </summary>
        public CutSetting() : base(-1, 0)
        {

        }

        /// <summary>
        /// Copies all fifteen values. The only reference-typed fields are strings, so the copy
        /// shares no mutable state with the source.
        /// </summary>
        public CutSetting(CutSetting other) :
            this(other.Id, other.Revision, other.MaterialThickness, other.Quality, other.PierceHeight,
                other.PierceDelay, other.CutHeight, other.CutFeed, other.Voltage, other.Kerf,
                other.RapidHeight, other.RPlane, other.Current, other.PlasmaPressure, other.ShieldPressure)
        {
        }

        /// <summary>
        /// Multiplies the six height, feed, kerf and plane values by scale. MaterialThickness,
        /// PierceDelay, Voltage and Current are left unscaled. For example, with scale 25.4 a
        /// CutHeight of 0.06 becomes 1.524.
        /// </summary>
        public CutSetting GetScaledForHalValues(double scale) =>
            new CutSetting(Id, Revision, MaterialThickness, Quality,
                PierceHeight * scale, PierceDelay, CutHeight * scale, CutFeed * scale,
                Voltage, Kerf * scale, RapidHeight * scale, RPlane * scale,
                Current, PlasmaPressure, ShieldPressure);

        /// <summary>
        /// The index is stored in Quality. With thickness 6.0, Quality 2 and index 3, the copy has
        /// Quality 3, so it no longer collides with or unique-matches the source on the
        /// thickness-and-quality key.
        /// </summary>
        public override CutSetting GetUniqueCopy(int id, int index) =>
            new CutSetting(id, Revision, MaterialThickness, index, PierceHeight, PierceDelay, CutHeight,
                CutFeed, Voltage, Kerf, RapidHeight, RPlane, Current, PlasmaPressure, ShieldPressure);

        /// <summary>
        /// Only the Id changes. Thickness and Quality stay the same, so the copy still
        /// unique-matches the source through that key.
        /// </summary>
        public override CutSetting GetCopyWithNewId(int id) =>
            new CutSetting(id, Revision, MaterialThickness, Quality, PierceHeight, PierceDelay, CutHeight,
                CutFeed, Voltage, Kerf, RapidHeight, RPlane, Current, PlasmaPressure, ShieldPressure);

        /// <summary>
        /// A collision is decided by MaterialThickness within the IsEqual tolerance together with
        /// an exactly equal Quality. Id is not considered.
        /// </summary>
        public override bool CouldCollide(CutSetting other) => 
            MaterialThickness.IsEqual(other.MaterialThickness, CUT_EQUALITY_SCALED_VARIANCE) && Quality == other.Quality;

        public override bool IsUniqueMatch(CutSetting other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two settings match if they share an Id, or if they share the thickness-and-quality
            // key even when their Ids differ.
            return Id == other.Id || (MaterialThickness.IsEqual(other.MaterialThickness, CUT_EQUALITY_SCALED_VARIANCE) && Quality == other.Quality);
        }

        public override bool Equals(CutSetting other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every field counts, including Id and Revision. The pressure strings are compared
            // exactly, so differences in case or whitespace break equality.
            return Id == other.Id && Revision == other.Revision &&
                   MaterialThickness.IsEqual(other.MaterialThickness, CUT_EQUALITY_SCALED_VARIANCE) && Quality == other.Quality &&
                   PierceHeight.IsEqual(other.PierceHeight, CUT_EQUALITY_SCALED_VARIANCE) && PierceDelay.IsEqual(other.PierceDelay, CUT_EQUALITY_SCALED_VARIANCE) &&
                   CutHeight.IsEqual(other.CutHeight, CUT_EQUALITY_SCALED_VARIANCE) && CutFeed.IsEqual(other.CutFeed, CUT_EQUALITY_SCALED_VARIANCE) &&
                   Voltage.IsEqual(other.Voltage, CUT_EQUALITY_SCALED_VARIANCE) && Kerf.IsEqual(other.Kerf, CUT_EQUALITY_SCALED_VARIANCE) &&
                   RapidHeight.IsEqual(other.RapidHeight, CUT_EQUALITY_SCALED_VARIANCE) && RPlane.IsEqual(other.RPlane, CUT_EQUALITY_SCALED_VARIANCE) &&
                   Current.IsEqual(other.Current, CUT_EQUALITY_SCALED_VARIANCE) && PlasmaPressure == other.PlasmaPressure && ShieldPressure == other.ShieldPressure;
        }
    }

    [JsonConverter(typeof(CutSettingTableJsonConverter))]
    public class CutSettingTable : PlasmaTechEntityBase<CutSettingTable>
    {
        public string Name { get; }
        public Solsarel.Core.Units.UnitDetail LengthUnit { get; }
        public Material Material { get; }
        public Gas PlasmaGas { get; }
        public Gas ShieldGas { get; }
        public PlasmaProcess PlasmaProcess { get; }

        /// <summary>
        /// The constructor stores the repositories passed to it directly, so the caller and the
        /// table share them. The parameterless constructor leaves both unset, which means null.
        /// </summary>
        public IUniqueEntityRepository<ConsumableGroup> ConsumableGroups { get; }
        public IUniqueEntityRepository<CutSetting> CutSettings { get; }

        public CutSettingTable(int id, int revision, string name, Solsarel.Core.Units.UnitDetail lengthUnit, Material material,
            Gas plasmaGas, Gas shieldGas, PlasmaProcess process, IUniqueEntityRepository<ConsumableGroup> groups, IUniqueEntityRepository<CutSetting> settings) :
            base(id, revision)
        {
            Name = name;
            LengthUnit = lengthUnit;
            Material = material;
            PlasmaGas = plasmaGas;
            ShieldGas = shieldGas;
            PlasmaProcess = process;

            ConsumableGroups = groups;
            CutSettings = settings;
        }

        /// <summary>
        /// Gives the copy new repositories. Groups are added as they are, and each setting passes
        /// through the CutSetting copy constructor.
        /// </summary>
        public CutSettingTable(CutSettingTable other) :
            this(other.Id, other.Revision, other.Name, other.LengthUnit, other.Material, other.PlasmaGas,
                    other.ShieldGas, other.PlasmaProcess, new InMemoryUniqueEntityRepository<ConsumableGroup>(), new InMemoryUniqueEntityRepository<CutSetting>())
        {
            foreach (var group in other.ConsumableGroups.Entities.Items)
            {
                ConsumableGroups.AddOrUpdate(group);
            }
            foreach (var setting in other.CutSettings.Entities.Items)
            {
                CutSettings.AddOrUpdate(new CutSetting(setting));
            }
        }

        /// <summary>
        /// Id -1 and revision 0 mark a table that has not yet been assigned an identity. Every
        /// property other than Name stays unset.
        /// </summary>
        public CutSettingTable() : base(-1, 0)
        {
            Name = "New Cut Setting Table";
        }

        /// <summary>
        /// The null-conditional checks let a table built by the parameterless constructor, whose
        /// repositories are null, be copied with empty repositories. The index is folded into the
        /// name through CreateOrUpdateStringWithIndex.
        /// </summary>
        public override CutSettingTable GetUniqueCopy(int id, int index)
        {
            InMemoryUniqueEntityRepository<ConsumableGroup> groups = new InMemoryUniqueEntityRepository<ConsumableGroup>();
            if (ConsumableGroups?.Entities != null)
            {
                foreach (var group in ConsumableGroups.Entities.Items)
                {
                    groups.AddOrUpdate(group);
                }
            }

            InMemoryUniqueEntityRepository<CutSetting> settings = new InMemoryUniqueEntityRepository<CutSetting>();
            if (CutSettings?.Entities != null)
            {
                foreach (var setting in CutSettings.Entities.Items)
                {
                    settings.AddOrUpdate(new CutSetting(setting));
                }
            }
            
            return new CutSettingTable(id, Revision, Name.CreateOrUpdateStringWithIndex(index), LengthUnit,
                Material, PlasmaGas, ShieldGas, PlasmaProcess, groups, settings);
        }

        /// <summary>
        /// Keeps the name unchanged. It iterates both repositories without null checks, so it
        /// expects both to be set.
        /// </summary>
        public override CutSettingTable GetCopyWithNewId(int id)
        {
            InMemoryUniqueEntityRepository<ConsumableGroup> groups = new InMemoryUniqueEntityRepository<ConsumableGroup>();
            foreach (var group in ConsumableGroups.Entities.Items)
            {
                groups.AddOrUpdate(group);
            }

            InMemoryUniqueEntityRepository<CutSetting> settings = new InMemoryUniqueEntityRepository<CutSetting>();
            foreach (var setting in CutSettings.Entities.Items)
            {
                settings.AddOrUpdate(new CutSetting(setting));
            }

            return new CutSettingTable(id, Revision, Name, LengthUnit, Material, PlasmaGas, ShieldGas, PlasmaProcess, groups, settings);
        }

        /// <summary>
        /// The decision rests on the names alone through EitherContainsLowerInvariant. No other
        /// field is consulted.
        /// </summary>
        public override bool CouldCollide(CutSettingTable other) => Name.EitherContainsLowerInvariant(other.Name);

        public override bool IsUniqueMatch(CutSettingTable other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Without a shared Id, the names must agree under CompareLowerNoWhitespace, and the
            // unit, material, both gases and the process must agree under ==.
            return Id == other.Id || (Name.CompareLowerNoWhitespace(other.Name) &&
                   Material == other.Material && LengthUnit == other.LengthUnit &&
                   PlasmaGas == other.PlasmaGas && ShieldGas == other.ShieldGas && PlasmaProcess == other.PlasmaProcess);
        }

        public override bool Equals(CutSettingTable other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // ConsumableGroups and CutSettings are not compared. Two tables whose settings differ
            // are still Equal if their Id, Revision, name and references agree.
            return Id == other.Id && Revision == other.Revision && Name.CompareLowerNoWhitespace(other.Name) &&
                Material == other.Material && LengthUnit == other.LengthUnit &&
                   PlasmaGas == other.PlasmaGas && ShieldGas == other.ShieldGas && PlasmaProcess == other.PlasmaProcess;
                   
        }
    }
}
