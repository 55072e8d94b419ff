/*
 * Turns command-line arguments into shim debug settings. These are an on/off flag, an optional
 * config path, the address, hostname and identifier to advertise, and seven TCP ports that keep
 * fixed defaults unless overridden. Parse builds a fresh instance on each call and is the only
 * code that can set the properties, since their setters are private.
 * DirectBellefenServiceDescriptors reads the host, hostname, identifier and ports from the result.
 */
using System;
using System.Collections.Generic;

namespace Solsarel.Mint.Diagnostics;

public sealed class BellefenShimDebugOptions
{
    public bool Enabled { get; private set; }
    public string ConfigPath { get; private set; }
    public string Host { get; private set; } = "127.0.0.1";
    public string Hostname { get; private set; } = "mint-shim.local.";
    public string Uuid { get; private set; } = "00000000-0000-0000-0000-00000000feed";
    public int StatusPort { get; private set; } = 5500;
    public int CommandPort { get; private set; } = 5501;
    public int LauncherPort { get; private set; } = 5502;
    public int LauncherCommandPort { get; private set; } = 5503;
    public int MessagePort { get; private set; } = 5504;
    public int HalComponentPort { get; private set; } = 5505;
    public int HalCommandPort { get; private set; } = 5506;

    /// <summary>
    /// Null input yields all defaults. Only the bare flag, written with "--" or "/" in any casing,
    /// sets Enabled; "--bellefen-shim=true" falls through to the key lookup and is ignored. Unknown
    /// keys and entries without "=" are skipped, and a repeated key keeps its last value.
    /// </summary>
    public static BellefenShimDebugOptions Parse(IEnumerable<string> args)
    {
        BellefenShimDebugOptions options = new BellefenShimDebugOptions();
        if (args == null)
        {
            return options;
        }

        foreach (string raw in args)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            string arg = raw.Trim();
            if (arg.Equals("--bellefen-shim", StringComparison.OrdinalIgnoreCase)
                || arg.Equals("/bellefen-shim", StringComparison.OrdinalIgnoreCase))
            {
                options.Enabled = true;
                continue;
            }

            // Any run of leading '-' or '/' is stripped and only the first '=' splits, so
            // "/shim-host=a=b" gives key "shim-host" and value "a=b".
            string[] parts = arg.TrimStart('-', '/').Split(new[] { '=' }, 2);
            if (parts.Length != 2)
            {
                continue;
            }

            // Keys are matched lowercased, but values are stored as typed, surrounding spaces
            // included.
            switch (parts[0].ToLowerInvariant())
            {
                case "debug-config":
                    // Trim('"') drops quotes at either end, so a quoted path containing a space
                    // keeps the space and loses only the quotes.
                    options.ConfigPath = parts[1].Trim('"');
                    break;
                case "shim-host":
                    options.Host = parts[1];
                    break;
                case "shim-hostname":
                    options.Hostname = parts[1];
                    break;
                case "shim-uuid":
                    options.Uuid = parts[1];
                    break;
                case "shim-status-port":
                    // int.Parse throws on a non-numeric or out-of-range value, which ends the
                    // whole parse rather than skipping that entry.
                    options.StatusPort = int.Parse(parts[1]);
                    break;
                case "shim-command-port":
                    options.CommandPort = int.Parse(parts[1]);
                    break;
                case "shim-launcher-port":
                    options.LauncherPort = int.Parse(parts[1]);
                    break;
                case "shim-launchercmd-port":
                    options.LauncherCommandPort = int.Parse(parts[1]);
                    break;
                case "shim-message-port":
                    options.MessagePort = int.Parse(parts[1]);
                    break;
                case "shim-halcomp-port":
                    options.HalComponentPort = int.Parse(parts[1]);
                    break;
                case "shim-halcmd-port":
                    options.HalCommandPort = int.Parse(parts[1]);
                    break;
            }
        }

        return options;
    }
}
