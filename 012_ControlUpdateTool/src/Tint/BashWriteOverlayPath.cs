/*
 * Builds the text of a bash script, stored under Filename, that uses sudo tee to write a fixed
 * overlay path into a device-tree overlay's path entry under configfs.
 */
using System.Text;

using Solsarel.Core;

namespace ControlUpdateTool.Tint {
public static class BashWriteOverlayPath {

  public const string Filename = "tint_overlay.sh";

  public static string GetFileContents()
  {
    StringBuilder b = new StringBuilder();

    b.AppendUnixLine("#!/bin/bash");
    b.AppendUnixLine("echo 'zynq/dtbo/zturn_jd2cb_r2_seronly_7z010_ol.dtbo' | sudo tee /sys/kernel/config/device-tree/overlays/btint/path");

    return b.ToString();
  }
}


}
