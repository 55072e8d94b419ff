/*
 * Groups edge-detect entries for one material, consumable group and length unit under a name,
 * keeping the entries in an IUniqueEntityRepository. The copy constructor, GetUniqueCopy and
 * GetCopyWithNewId each put the entries into a new InMemoryUniqueEntityRepository. Adding to or
 * removing from a copy therefore leaves the source's repository unchanged. Identity checks use the
 * Id, the name and the three related references; the entries themselves are never compared.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Units;
using Solsarel.Core.Unique;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
  [JsonConverter(typeof(ThcEdgeDetectSettingTableJsonConverter))]
  public class ThcEdgeDetectSettingTable : PlasmaTechEntityBase<ThcEdgeDetectSettingTable>
  {
    public String                                    Name               { get; }
    public UnitDetail                                LengthUnit         { get; }
    public Material                                  Material           { get; }    
    public ConsumableGroup                           ConsumableGroup    { get; }
    public IUniqueEntityRepository<ThcEdgeDetectSetting> EdgeDetectSettings { get; }

    public ThcEdgeDetectSettingTable(Int32 id, Int32 revision, String name, UnitDetail lengthUnit, 
      Material material, ConsumableGroup consumableGroup, IUniqueEntityRepository<ThcEdgeDetectSetting> edgeSettings) : base(id, revision)
    {
      this.Name = name;
      this.LengthUnit = lengthUnit;
      this.Material = material;      
      this.ConsumableGroup = consumableGroup;
      this.EdgeDetectSettings = edgeSettings;
    }

    /// <summary>
    /// The new repository receives the source's own entry objects. The two copy methods below
    /// instead add a fresh ThcEdgeDetectSetting, built by its copy constructor, for each entry.
    /// </summary>
    public ThcEdgeDetectSettingTable(ThcEdgeDetectSettingTable other) : this(other.Id, other.Revision, other.Name,
      other.LengthUnit, other.Material, other.ConsumableGroup, new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>())
    {      
      foreach(ThcEdgeDetectSetting setting in other.EdgeDetectSettings .Entities.Items)
      {
        this.EdgeDetectSettings.AddOrUpdate(setting);
      }
    }

    /// <summary>
    /// Leaves EdgeDetectSettings, LengthUnit, Material and ConsumableGroup null; the null test on
    /// EdgeDetectSettings in the copy methods covers this case.
    /// </summary>
    public ThcEdgeDetectSettingTable() : base(-1, 0)
    {
      this.Name = "New Edge Detect Setting Table";
    }

    /// <summary>
    /// Only the name changes, through CreateOrUpdateStringWithIndex. The copied entries keep their
    /// own Ids and Revisions, and the related objects are shared with the source.
    /// </summary>
    public override ThcEdgeDetectSettingTable GetUniqueCopy(Int32 id, Int32 index)
    {
      var settings = new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>();
      if(this.EdgeDetectSettings != null && this.EdgeDetectSettings.Count > 0)
      {
        foreach(ThcEdgeDetectSetting setting in this.EdgeDetectSettings.Entities.Items)
          settings.AddOrUpdate(new ThcEdgeDetectSetting(setting));
      }

      return new ThcEdgeDetectSettingTable(id, this.Revision, this.Name.CreateOrUpdateStringWithIndex(index), this.LengthUnit,
        this.Material, this.ConsumableGroup, settings);
    }

    public override ThcEdgeDetectSettingTable GetCopyWithNewId(Int32 id)
    {
      var settings = new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>();
      if(this.EdgeDetectSettings != null && this.EdgeDetectSettings.Count > 0)
      {
        foreach(ThcEdgeDetectSetting setting in this.EdgeDetectSettings.Entities.Items)
          settings.AddOrUpdate(new ThcEdgeDetectSetting(setting));
      }

      return new ThcEdgeDetectSettingTable(id, this.Revision, this.Name, this.LengthUnit,
        this.Material, this.ConsumableGroup, settings);
    }

    /// <summary>
    /// Decided on Name alone through EitherContainsLowerInvariant; material, unit and consumable
    /// group are not consulted.
    /// </summary>
    public override Boolean CouldCollide(ThcEdgeDetectSettingTable other)
    {
      return this.Name.EitherContainsLowerInvariant(other.Name);
    }

    /// <summary>
    /// A shared Id is a match on its own. Otherwise the names must agree under
    /// CompareLowerNoWhitespace, and the material, unit and consumable group must be equal under
    /// ==.
    /// </summary>
    public override Boolean IsUniqueMatch(ThcEdgeDetectSettingTable other)
    {
      if(other == null) { return (false); }
      if(Object.ReferenceEquals(this, other)) { return (true); }
      
      return (this.Id == other.Id) ||
        (this.Name.CompareLowerNoWhitespace(other.Name) && this.Material == other.Material &&
        this.LengthUnit == other.LengthUnit && this.ConsumableGroup == other.ConsumableGroup);
    }

    /// <summary>
    /// Unlike IsUniqueMatch, this also requires the same Revision, and it does not look at
    /// EdgeDetectSettings.
    /// </summary>
    public override Boolean Equals(ThcEdgeDetectSettingTable other)
    {
      if(other == null) { return (false); }
      if(Object.ReferenceEquals(this, other)) { return (true); }
      
      return this.Id == other.Id && this.Revision == other.Revision && this.Name.CompareLowerNoWhitespace(other.Name)
        && this.Material == other.Material && this.LengthUnit == other.LengthUnit && this.ConsumableGroup == other.ConsumableGroup;
    }
  }
}
