/*
 * Holds the default settings for an attachment, each wrapped in a titled property, and merges an
 * overriding instance onto a base instance. The constructor gives every raw value its display
 * title. GetDefaultConfig supplies the fallback values for the merge. OverlayOnBase builds a new
 * instance from this object, the base and those fallbacks. Reading and writing JSON goes through
 * the converter named in the attribute.
 */
namespace Solsarel.Cnc.Configuration;

using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using Newtonsoft.Json;

[JsonConverter(typeof(AttachmentDefaultsConfigJsonConverter))]
public class AttachmentDefaultsConfig : IOverlayableConfig
{
  #region Properties

  public TitledProperty<UnitizedPosition> Offset { get; }

  public TitledProperty<double> OnDwell { get; }

  public TitledProperty<double> OffDwell { get; }

  public TitledProperty<double> RapidHeight { get; }

  public TitledProperty<double> OperationalHeight { get; }

  public TitledProperty<double> FeedRate { get; }

  public TitledProperty<double> PlungeFeedRate { get; }

  public TitledProperty<double> TimeoutSeconds { get; }

  #endregion

  #region Construction and initialization

  public AttachmentDefaultsConfig(UnitizedPosition offset, double onDwell, double offDwell, double rapidHeight, double operationalHeight, double feed, double plungeFeed, double timeoutSeconds)
  {
    Offset = new TitledProperty<UnitizedPosition>("Offset", offset);
    OnDwell = new TitledProperty<double>("On Dwell", onDwell);
    OffDwell = new TitledProperty<double>("Off Dwell", offDwell);
    RapidHeight = new TitledProperty<double>("Rapid Height", rapidHeight);
    OperationalHeight = new TitledProperty<double>("Operational Height", operationalHeight);
    FeedRate = new TitledProperty<double>("Feed Rate", feed);
    PlungeFeedRate = new TitledProperty<double>("Plunge Feed Rate", plungeFeed);
    TimeoutSeconds = new TitledProperty<double>("Timeout Seconds", timeoutSeconds);
  }

  public static AttachmentDefaultsConfig GetDefaultConfig()
  {
    // The offset is null, the numbers are zero and the timeout is -1. The JSON converter uses the
    // same values when a key is missing, so the two places must be changed together.
    return new AttachmentDefaultsConfig(null, 0, 0, 0, 0, 0, 0, -1);
  }

  public object OverlayOnBase(object baseConfig)
  {
    // A null base returns this same instance, not a copy.
    if (baseConfig is null)
      return this;

    var defaults = GetDefaultConfig();
    // The cast throws InvalidCastException if the base is any other type.
    var baseConfig2 = (AttachmentDefaultsConfig) baseConfig;
    double epsilon = MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR;
    // The offset is taken from this object unless it is null, in which case the base offset is
    // used. Each numeric setting is passed to OverlayHelpers with its own value, the base value,
    // the default value and the shared tolerance.
    var result = new AttachmentDefaultsConfig(Offset.Value ?? baseConfig2.Offset.Value
        , OverlayHelpers.OverlayOnBase(OnDwell, baseConfig2.OnDwell, defaults.OnDwell, epsilon)
        , OverlayHelpers.OverlayOnBase(OffDwell, baseConfig2.OffDwell, defaults.OffDwell, epsilon)
        , OverlayHelpers.OverlayOnBase(RapidHeight, baseConfig2.RapidHeight, defaults.RapidHeight, epsilon)
        , OverlayHelpers.OverlayOnBase(OperationalHeight, baseConfig2.OperationalHeight, defaults.OperationalHeight, epsilon)
        , OverlayHelpers.OverlayOnBase(FeedRate, baseConfig2.FeedRate, defaults.FeedRate, epsilon)
        , OverlayHelpers.OverlayOnBase(PlungeFeedRate, baseConfig2.PlungeFeedRate, defaults.PlungeFeedRate, epsilon)
        , OverlayHelpers.OverlayOnBase(TimeoutSeconds, baseConfig2.TimeoutSeconds, defaults.TimeoutSeconds, epsilon)
        );
    return result;
  }

  #endregion
}
