/*
 * Builds a fixed read-only cache of seven service descriptors straight from the shim options, so
 * each service is addressed at the configured host and ports. All descriptors share the host,
 * hostname and identifier and differ only by type, name and port. Set writes each property through
 * reflection, using the property's setter whether it is public or not.
 */
using System;
using Bellefen.Core;
using DynamicData;

namespace Solsarel.Mint.Diagnostics;

internal static class DirectBellefenServiceDescriptors
{
    public static IObservableCache<ServiceDescriptor, string> Create(BellefenShimDebugOptions options)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // The cache key is the descriptor's Name; the seven names are distinct, so all seven stay,
        // whereas a repeated name would replace the earlier entry.
        SourceCache<ServiceDescriptor, string> descriptors = new SourceCache<ServiceDescriptor, string>(
            service => service.Name);
        descriptors.AddOrUpdate(Create(options, "launcher", "shim-launcher", options.LauncherPort));
        descriptors.AddOrUpdate(Create(options, "launchercmd", "shim-launchercmd", options.LauncherCommandPort));
        descriptors.AddOrUpdate(Create(options, "status", "shim-status", options.StatusPort));
        descriptors.AddOrUpdate(Create(options, "command", "shim-command", options.CommandPort));
        descriptors.AddOrUpdate(Create(options, "error", "shim-message", options.MessagePort));
        descriptors.AddOrUpdate(Create(options, "halrcomp", "shim-halrcomp", options.HalComponentPort));
        descriptors.AddOrUpdate(Create(options, "halrcmd", "shim-halrcmd", options.HalCommandPort));
        return descriptors.AsObservableCache();
    }

    private static ServiceDescriptor Create(
        BellefenShimDebugOptions options,
        string type,
        string name,
        int port)
    {
        string uri = $"tcp://{options.Hostname.TrimEnd('.')}:{port}";
        string resolvedUri = $"tcp://{options.Host}:{port}";
        ServiceDescriptor descriptor = new ServiceDescriptor();
        Set(descriptor, nameof(ServiceDescriptor.Hostname), options.Hostname);
        Set(descriptor, nameof(ServiceDescriptor.IPAddress), options.Host);
        Set(descriptor, nameof(ServiceDescriptor.HostUuid), options.Uuid);
        Set(descriptor, nameof(ServiceDescriptor.Type), type);
        Set(descriptor, nameof(ServiceDescriptor.Name), name);
        // Each service Uuid is the host identifier followed by "-" and the type, e.g. the default
        // identifier ending in "feed-status".
        Set(descriptor, nameof(ServiceDescriptor.Uuid), options.Uuid + "-" + type);
        Set(descriptor, nameof(ServiceDescriptor.Uri), uri);
        Set(descriptor, nameof(ServiceDescriptor.ResolvedUri), resolvedUri);
        Set(descriptor, nameof(ServiceDescriptor.Port), port);
        return descriptor;
    }

    /// <summary>
    /// Looks up a public instance property by name and calls its setter, non-public setters
    /// included. A missing property or setter throws InvalidOperationException naming it, and a
    /// value of the wrong type makes Invoke throw. Port arrives as a boxed int.
    /// </summary>
    private static void Set(ServiceDescriptor descriptor, string propertyName, object value)
    {
        System.Reflection.MethodInfo setter = typeof(ServiceDescriptor)
            .GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            ?.GetSetMethod(true);
        if (setter == null)
        {
            throw new InvalidOperationException($"{nameof(ServiceDescriptor)}.{propertyName} setter not found.");
        }

        setter.Invoke(descriptor, new[] { value });
    }
}
