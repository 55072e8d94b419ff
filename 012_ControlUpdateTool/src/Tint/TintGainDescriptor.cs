/*
 * Immutable value holders: a pair of doubles, and a descriptor that groups one pair for the
 * firmware and one for a backup file.
 */
namespace ControlUpdateTool.Tint {
public class TintGainPair
{
  public double M { get; }
  public double B { get; }

  public TintGainPair(double m, double b)
  {
    M = m;
    B = b;
  }
}


public class TintGainDescriptor
{
  public TintGainPair FirmwareGains { get; }
  public TintGainPair BackupFileGains { get; }


  public TintGainDescriptor(TintGainPair firmwareGains, TintGainPair backupFileGains)
  {
    FirmwareGains = firmwareGains;
    BackupFileGains = backupFileGains;
  }
}


}
