/*
 * Defines a shared file extension descriptor naming .plasmalog files as THC Debug Log File
 * entries.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using System.IO;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Plasma
{
  public static class PlasmaGlobalProperties
  {
    public static FileExtensionDescriptor ThcDebugFileExtensionDescriptor = new("THC Debug Log File", new List<string>()
    {
      ".plasmalog"
    });
  }
}
