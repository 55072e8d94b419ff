/*
 * Describes a firmware version, which may be tied to a file, parsed either from a file name split
 * on underscores or from a dotted version string. Create counts the trailing segments that are
 * whole integers and accepts exactly two, with maintenance set to 0, or exactly three. Any other
 * count yields null. Equality checks compare versions first and then file paths, ignoring case and
 * whitespace.
 */
using System;
using System.IO;

using Solsarel.Core;
using Solsarel.Cnc.Machine.Launching;

namespace ControlUpdateTool.Tint
{


  public class TintFirmwareFileDescriptor
  {
    public string VersionString
    {
      // Empty when Version is null.
      get => GetVersionString();
    }

    public VersionTuple Version { get; }
    public string FilePath { get; }


    public TintFirmwareFileDescriptor(VersionTuple version, string filepath)
    {
      Version = version;
      FilePath = filepath;
    }


    public static TintFirmwareFileDescriptor CreateFromPath(string filepath)
    {
      // The extension is removed before splitting, so "fw_1_4_2.bin" is parsed as "fw_1_4_2".
      string name = Path.GetFileNameWithoutExtension(filepath);
      return Create(name, '_', filepath);
    }


    public static TintFirmwareFileDescriptor CreateFromQuery(string versionString)
    {
      // Query descriptors have no file path, so IsEqual matches them only against descriptors
      // whose path is also null or empty.
      return Create(versionString, '.', null);
    }


    private static TintFirmwareFileDescriptor Create(string versionString, char delim, string filepath)
    {
      string[] temp = versionString.Split(delim);

      int validVersions = 0;
      // Walks back from the end until a segment is not an integer. For example, ["fw","1","4","2"]
      // counts 3 and gives 1.4.2, "2.0" counts 2 and gives 2.0.0, and "a_1_2_3_4" counts 4 and
      // gives null.
      for (int i = temp.Length - 1; i >= 0; i--)
      {
        int test;
        if (int.TryParse(temp[i], out test) == false)
        {
          break;
        }

        validVersions++;
      }

      if (validVersions == 2)
      {
        // Only the last segments are used, so any text before the numbers is ignored.
        return ParseDoubleDescriptor(temp, filepath);
      }

      if (validVersions == 3)
      {
        return ParseTupleDescriptor(temp, filepath);
      }

      return null;
    }


    private static TintFirmwareFileDescriptor ParseDoubleDescriptor(string[] version, string filepath)
    {
      int major;
      int minor;
      if (int.TryParse(version[version.Length - 2], out major) && 
        int.TryParse(version[version.Length - 1], out minor))
      {
        return new TintFirmwareFileDescriptor(new VersionTuple(major, minor, 0), filepath);
      }

      return null;
    }


    private static TintFirmwareFileDescriptor ParseTupleDescriptor(string[] version, string filepath)
    {
      int major;
      int minor;
      int maintenence;
      if (int.TryParse(version[version.Length - 3], out major) &&
        int.TryParse(version[version.Length - 2], out minor) &&
        int.TryParse(version[version.Length - 1], out maintenence))
      {
        return new TintFirmwareFileDescriptor(new VersionTuple(major, minor, maintenence), filepath);
      }

      return null;
    }


    private string GetVersionString()
    {
      if (Version == null)
      {
        return string.Empty;
      }

      return Version.VersionString;
    }


    public bool VersionsEqual(TintFirmwareFileDescriptor other)
    {
      if (other == null)
      {
        return false;
      }

      // Two null versions count as equal, but a null version never equals a non-null one.
      if (Version == null)
      {
        if (other.Version != null)
        {
          return false;
        }
      }
      else if (Version.IsEqual(other.Version) == false)
      {
        return false;
      }

      return true;
    }


    public bool IsEqual(TintFirmwareFileDescriptor other)
    {
      if (VersionsEqual(other) == false)
      {
        return false;
      }

      // Null and empty paths are treated alike, so a null path matches an empty one.
      if (string.IsNullOrEmpty(FilePath) && string.IsNullOrEmpty(other.FilePath))
      {
        // both file paths are empty
        return true;
      }

      // case insensitive file path comparison without whitespace (error prone otherwise)
      if (FilePath == null || StringExtensions.CompareLowerNoWhitespace(FilePath, other.FilePath) == false)
      {
        // A null path on this side reaches here only when the other path is non-empty, so the two
        // differ.
        return false;
      }

      return true;
    }
  }


}
