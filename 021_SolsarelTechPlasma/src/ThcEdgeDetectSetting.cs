/*
 * Describes one edge-detect entry: a material thickness range plus three slope and bound values,
 * identified by the Id and Revision held in its base class. Copies come from the copy constructor,
 * GetUniqueCopy and GetCopyWithNewId. CouldCollide and IsUniqueMatch judge identity by the
 * thickness range, with IsUniqueMatch also accepting a shared Id. Equals additionally checks Id,
 * Revision and the three other values. Every comparison of doubles goes through IsEqual with
 * EDGE_EQUALITY_SCALED_VARIANCE.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Units;
using Solsarel.Core.Unique;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
  [JsonConverter(typeof(ThcEdgeDetectSettingJsonConverter))]
  public sealed class ThcEdgeDetectSetting : PlasmaTechEntityBase<ThcEdgeDetectSetting>
  {
    public Double MaterialThicknessMin { get; }
    public Double MaterialThicknessMax { get; }
    public Double PositiveSlope { get; }
    public Double EdgeBound { get; }
    public Double SampleSlope { get; }

    public ThcEdgeDetectSetting(Int32 id, Int32 revision, Double materialThicknessMin, Double materialThicknessMax, 
      Double positiveSlope, Double edgeBound, Double sampleSlope) : base(id, revision)
    {
      this.MaterialThicknessMin = materialThicknessMin;
      this.MaterialThicknessMax = materialThicknessMax;
      this.PositiveSlope = positiveSlope;
      this.EdgeBound = edgeBound;
      this.SampleSlope = sampleSlope;
    }

    /// <summary>
    /// Keeps the Id and Revision of the source, so the copy carries the same identity as the entry
    /// it was made from.
    /// </summary>
    public ThcEdgeDetectSetting(ThcEdgeDetectSetting other) :this(other.Id, other.Revision, other.MaterialThicknessMin, other.MaterialThicknessMax, 
      other.PositiveSlope, other.EdgeBound, other.SampleSlope)
    {
    }

    /// <summary>
    /// Gives Id -1 and Revision 0, with every double left at 0. The JSON converter turns an Id of
    /// zero or below into null, so an entry made this way does not come back from a JSON round
    /// trip.
    /// </summary>
    public ThcEdgeDetectSetting() : base(-1, 0)
    {
    }


    /// <summary>
    /// Replaces both thickness bounds with the index and keeps the slope values; for example, index
    /// 3 gives a copy whose MaterialThicknessMin and MaterialThicknessMax are both 3.0.
    /// </summary>
    public override ThcEdgeDetectSetting GetUniqueCopy(Int32 id, Int32 index)
    {
      return new ThcEdgeDetectSetting(id, this.Revision, (Double)index, (Double)index, this.PositiveSlope, this.EdgeBound,
        this.SampleSlope);
    }

    public override ThcEdgeDetectSetting GetCopyWithNewId(Int32 id)
    {
      return new ThcEdgeDetectSetting(id, this.Revision, this.MaterialThicknessMin, this.MaterialThicknessMax, this.PositiveSlope, this.EdgeBound,
        this.SampleSlope);
    }

    public static readonly Double EDGE_EQUALITY_SCALED_VARIANCE = Math.Pow(10, 6);
    /// <summary>
    /// Two entries could collide only when both thickness bounds match; Id, Revision and the slope
    /// values play no part.
    /// </summary>
    public override Boolean CouldCollide(ThcEdgeDetectSetting other)
    {
      return this.MaterialThicknessMin.IsEqual(other.MaterialThicknessMin, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.MaterialThicknessMax.IsEqual(other.MaterialThicknessMax, EDGE_EQUALITY_SCALED_VARIANCE);
    }
    /// <summary>
    /// A shared Id is enough on its own; otherwise the same thickness range counts as the same
    /// entry even when the Ids differ.
    /// </summary>
    public override Boolean IsUniqueMatch(ThcEdgeDetectSetting other)
    {
      if(other == null) { return (false); }
      if(Object.ReferenceEquals(this, other)) { return (true); }

      return this.Id == other.Id ||
        (this.MaterialThicknessMin.IsEqual(other.MaterialThicknessMin, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.MaterialThicknessMax.IsEqual(other.MaterialThicknessMax, EDGE_EQUALITY_SCALED_VARIANCE));
    }

    public override Boolean Equals(ThcEdgeDetectSetting other)
    {
      if(other == null) { return (false); }
      if(Object.ReferenceEquals(this, other)) { return (true); }

      return this.Id == other.Id &&
        this.Revision == other.Revision &&
        this.MaterialThicknessMin.IsEqual(other.MaterialThicknessMin, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.MaterialThicknessMax.IsEqual(other.MaterialThicknessMax, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.PositiveSlope.IsEqual(other.PositiveSlope, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.EdgeBound.IsEqual(other.EdgeBound, EDGE_EQUALITY_SCALED_VARIANCE) &&
        this.SampleSlope.IsEqual(other.SampleSlope, EDGE_EQUALITY_SCALED_VARIANCE);
    }

  }
}
