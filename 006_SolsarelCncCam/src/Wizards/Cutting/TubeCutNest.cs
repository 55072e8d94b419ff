/*
 * Defines the tube-cut nest file type: a serializer bound to the nest file extension descriptor,
 * and a nest model that carries tube, spacing, lead and coolant settings plus its parts list, with
 * Path kept out of the JSON.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Files;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Cam.Wizards.Cutting
{
  public class TubeCutNestSerializer : FileSerializer
  {
    /// <summary>
    /// The injected object serializer does the actual encoding; this class only pairs it with the
    /// nest extension descriptor.
    /// </summary>
    public TubeCutNestSerializer(IObjectSerializer serializer)
      : base(CamGlobalProperties.TubeCutNestFileExtensionDescriptor, serializer)
    {
    }
  }

  public partial class TubeCutNest : IFileSerializableObject
  {
    /// <summary>
    /// Where the nest was loaded from or is saved to; not part of the file.
    /// </summary>
    [JsonIgnore]
    public string Path { get; set; }
    public double TubeDiameter { get; set; }
    public double PartSpacing { get; set; }
    public double LeadInLength { get; set; }
    public double LeadOutLength { get; set; }
    public double OvercutLength { get; set; }
    public double LengthCorrection { get; set; }
    public double CoolantDwellSeconds { get; set; }
    public List<TubePart> Parts { get; set; }
  }
}
