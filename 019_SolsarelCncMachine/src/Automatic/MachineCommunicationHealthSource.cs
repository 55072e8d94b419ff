/*
 * Describes one service whose communication health is tracked: a key, a display name, the service
 * itself and a flag for whether the service being unavailable blocks a run.
 */
using System;
using Bellefen.Service;

namespace Solsarel.Cnc.Machine.Automatic
{
  public sealed class MachineCommunicationHealthSource
  {
    public string Key { get; }
    public string DisplayName { get; }
    public IService Service { get; }
    public bool BlocksRunWhenUnavailable { get; }

    public MachineCommunicationHealthSource(
      string key,
      string displayName,
      IService service,
      bool blocksRunWhenUnavailable)
    {
      // Keys and display names that are null, empty or whitespace only are rejected, and a null
      // service throws ArgumentNullException.
      if (string.IsNullOrWhiteSpace(key))
      {
        throw new ArgumentException("A communication health key is required.", nameof(key));
      }

      if (string.IsNullOrWhiteSpace(displayName))
      {
        throw new ArgumentException("A communication health display name is required.", nameof(displayName));
      }

      Key = key;
      DisplayName = displayName;
      Service = service ?? throw new ArgumentNullException(nameof(service));
      BlocksRunWhenUnavailable = blocksRunWhenUnavailable;
    }
  }
}
