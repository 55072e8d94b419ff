/*
 * Writes HAL wiring for machine device outputs and derives the channel and net names used for
 * them. Under the Direct policy a source goes straight to its target pin; any other policy routes
 * it through a "devout" channel that gets its emergency policy, initial value and override flag
 * set statically. The command source is then wired to cmd-in, a command-valid net to cmd-valid,
 * optional override nets to their pins, and the channel's output to the target pin. The two public
 * Append methods differ only in whether the source is a pin or an existing net.
 */
using System;
using System.Text;

namespace Solsarel.Cnc.Configuration;

public static class DeviceOutputHal
{
    public static bool UsesDeviceOutput(MachineDeviceOutputEmergencyPolicy policy)
    {
        // Every policy except Direct needs a MachineDeviceOutputsConfig in the Append methods.
        return policy != MachineDeviceOutputEmergencyPolicy.Direct;
    }

    public static string GetAuxOutputChannelName(MachineAuxOutputConfig output)
    {
        // A non-empty override replaces the generated name; otherwise user output 3 gives
        // "auxout3", formatted with invariant culture.
        if (!string.IsNullOrEmpty(output.NetNameOverride.Value))
            return output.NetNameOverride.Value;

        return FormattableString.Invariant($"auxout{output.UserOutputNumber.Value}");
    }

    public static string GetProbeActivationChannelName(MachineGpioProbeConfig probe)
    {
        return $"{probe.HalSafeName}-en";
    }

    public static string GetProbeActuationChannelName(MachineGpioProbeConfig probe)
    {
        // Without a separate actuation path, activation and actuation share one "<HalSafeName>-en"
        // channel.
        if (!probe.HasSeparateActuationPath())
            return GetProbeActivationChannelName(probe);

        return $"{probe.HalSafeName}-actuate";
    }

    public static string GetPositionDependentOutputChannelName(MachinePositionDependentOutputConfig output)
    {
        return $"{output.InstanceName.ToLowerInvariant()}-out";
    }

    public static string GetSafeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "unnamed";

        // Null or blank input gives "unnamed"; " Spindle Fan_1.x " gives "spindle-fan-1-x".
        return name.Trim().ToLowerInvariant().Replace(' ', '-').Replace('_', '-').Replace('.', '-');
    }

    public static void AppendDeviceOutput(
        StringBuilder sb,
        string name,
        string normalSourcePin,
        string outputTargetPin,
        MachineDeviceOutputEmergencyPolicy policy,
        MachineDeviceOutputsConfig? deviceOutputsConfig,
        string? commandValidNet = null,
        bool initialValue = false,
        bool manualOverrideEnabled = false)
    {
        AppendDeviceOutput(
            sb,
            name,
            normalSourcePin,
            outputTargetPin,
            policy,
            deviceOutputsConfig,
            commandValidNet,
            initialValue,
            manualOverrideEnabled,
            sourceIsNet: false);
    }

    public static void AppendDeviceOutputFromCommandNet(
        StringBuilder sb,
        string name,
        string normalSourceNet,
        string outputTargetPin,
        MachineDeviceOutputEmergencyPolicy policy,
        MachineDeviceOutputsConfig? deviceOutputsConfig,
        string? commandValidNet = null,
        bool initialValue = false,
        bool manualOverrideEnabled = false)
    {
        AppendDeviceOutput(
            sb,
            name,
            normalSourceNet,
            outputTargetPin,
            policy,
            deviceOutputsConfig,
            commandValidNet,
            initialValue,
            manualOverrideEnabled,
            sourceIsNet: true);
    }

    private static void AppendDeviceOutput(
        StringBuilder sb,
        string name,
        string normalSource,
        string outputTargetPin,
        MachineDeviceOutputEmergencyPolicy policy,
        MachineDeviceOutputsConfig? deviceOutputsConfig,
        string? commandValidNet,
        bool initialValue,
        bool manualOverrideEnabled,
        bool sourceIsNet)
    {
        if (!UsesDeviceOutput(policy))
        {
            // A net source is joined to the target pin directly; a pin source gets a new net named
            // after the output.
            if (sourceIsNet)
                HalHelpers.AppendHalNetConnection(sb, normalSource, outputTargetPin);
            else
                HalHelpers.AppendHalNewNetConnection(sb, name, normalSource, outputTargetPin);
            return;
        }

        // The channel index and HAL name below come from this config, so it cannot be missing
        // here.
        if (deviceOutputsConfig == null)
            throw new InvalidOperationException("MachineDeviceOutputsConfig is required when a device output policy is used.");

        var instanceName = "devout";
        var channelIndex = deviceOutputsConfig.GetChannelIndex(name);
        var channelName = deviceOutputsConfig.GetChannelHalName(name);
        // Channel index 2 gives the pin prefix "devout.2".
        var safetyPrefix = FormattableString.Invariant($"{instanceName}.{channelIndex}");
        // A net source becomes the command net itself; a pin source feeds a new
        // "<channelName>-cmd" net.
        var commandNet = sourceIsNet ? normalSource : $"{channelName}-cmd";

        // The policy is written as its numeric enum value.
        HalHelpers.AppendStaticHalPinSetting(sb, $"{safetyPrefix}.emergency-policy", FormattableString.Invariant($"{(int)policy}"));
        HalHelpers.AppendStaticHalPinSetting(sb, $"{safetyPrefix}.initial-value", initialValue ? "1" : "0");
        HalHelpers.AppendStaticHalPinSetting(sb, $"{safetyPrefix}.override-enabled", manualOverrideEnabled ? "1" : "0");

        if (sourceIsNet)
            HalHelpers.AppendHalNetConnection(sb, commandNet, $"{safetyPrefix}.cmd-in");
        else
            HalHelpers.AppendHalNewNetConnection(sb, commandNet, normalSource, $"{safetyPrefix}.cmd-in");
        // A caller-supplied command-valid net takes precedence over the one in the config.
        HalHelpers.AppendHalNetConnection(sb, commandValidNet ?? deviceOutputsConfig.CommandValidNet.Value, $"{safetyPrefix}.cmd-valid");
        // Override nets are wired only when manual override is enabled, matching the
        // override-enabled pin set above.
        if (manualOverrideEnabled)
        {
            HalHelpers.AppendHalNetConnection(sb, $"{channelName}-override-set", $"{safetyPrefix}.override-set");
            HalHelpers.AppendHalNetConnection(sb, $"{channelName}-override-release", $"{safetyPrefix}.override-release");
            HalHelpers.AppendHalNetConnection(sb, $"{channelName}-override-value", $"{safetyPrefix}.override-value");
        }
        // The net named after the output now carries the channel's gated output rather than the
        // raw source.
        HalHelpers.AppendHalNewNetConnection(sb, name, $"{safetyPrefix}.out", outputTargetPin);
    }
}
