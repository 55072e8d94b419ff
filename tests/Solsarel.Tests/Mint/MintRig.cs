/*
 * Builds Mint's Bootstrapper headless for tests, with a fresh temporary root holding settings, a
 * local copy and a controller folder. The folder is reached through Mint's local-mirror remote
 * file system, created by reflection. The constructor assembles a RootScope and injects it into
 * the bootstrapper's private field. Resolve then sets the scope's machine configuration, and Call
 * or CallInternal reach private bootstrapper or internal static methods by name. Resolve must come
 * before bootstrapper steps that read the machine configuration, and Dispose deletes the whole
 * root.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Globalization;
using Newtonsoft.Json;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Mint;
using Solsarel.Mint.Scopes;

namespace Solsarel.Tests.Mint
{
    /// <summary>
    /// Mint's bootstrapper as the shim path sets it up, without any window: settings, a local copy
    /// and a controller folder (Mint's own local-mirror file system) under a temporary folder, and
    /// the machine configuration resolved the way StartWithBellefenShim resolves it. The start-up
    /// steps are private to the bootstrapper and are called by name.
    /// </summary>
    internal sealed class MintRig : IDisposable
    {
        public const string RemoteRoot = "/tmp/solsarel";

        public MintRig()
        {
            // The shim path starts with its local copy and controller folders made.
            Directory.CreateDirectory(Path.Combine(Root, "local"));
            // Indented output with defaults included, so saved JSON carries every field.
            var serializer = new JsonObjectSerializer(new JsonSerializerSettings { Formatting = Formatting.Indented, DefaultValueHandling = DefaultValueHandling.Include });
            Factory = new MachineMainConfigFactory(serializer);
            // The mirror type is internal to Mint's assembly, so it is looked up by name; the true
            // argument makes a missing type throw.
            var mirrorType = typeof(Bootstrapper).Assembly.GetType("Solsarel.Mint.Diagnostics.LocalMirrorRemoteFileSystem", true);
            Scope = new RootScope
            {
                ApplicationSettings = new SettingsManager(serializer, Path.Combine(Root, "user"), Path.Combine(Root, "machine")),
                SchedulerProvider = new ImmediateSchedulers(),
                Translator = new NoTranslationTranslator(CultureInfo.InvariantCulture),
                UnitProvider = new DefaultUnitDetailProvider(),
                FileRepository = new RemoteFileRepository(
                    (IRemoteFileSystem)Activator.CreateInstance(mirrorType, Controller, RemoteRoot), Path.Combine(Root, "local"), RemoteRoot),
            };
            // Set after the initializer because it needs the scope's own schedulers, translator
            // and units.
            Scope.EditingVmCommonServices = new EditingVmCommonServices(Scope.SchedulerProvider, Scope.Translator, null, Scope.UnitProvider);
            // Gives the bootstrapper's private start-up steps this scope instead of one they would
            // build.
            Set("rootScope_", Scope);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Root already exists when the
        /// folders are made.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "mint-rig-" + Guid.NewGuid().ToString("N"));

        public string Controller => Path.Combine(Root, "controller");

        public Bootstrapper Boot { get; } = new Bootstrapper(new[] { "--bellefen-shim" });

        public RootScope Scope { get; }

        public MachineMainConfigFactory Factory { get; }

        /// <summary>
        /// As the shim path: the overlaid configuration, its variants resolved by the flash record.
        /// </summary>
        public MachineConfigScope Resolve(string configPath)
        {
            // The flash record takes the config file's name without extension as its second value;
            // its options drive variant resolution.
            var flash = new FlashMachineConfig("00000000-0000-0000-0000-00000000feed", Path.GetFileNameWithoutExtension(configPath), "SIM-MACHINE", "SIM-CONTROL");
            var overlay = new OverlayedMachineMainConfig(Factory);
            overlay.BuildFromTop(configPath);
            // Falls back to the overlaid configuration when the resolver returns null.
            var config = VariantResolver.Resolve(overlay.OverlayedConfig, flash.Options) ?? overlay.OverlayedConfig;
            // Stored on the scope so later bootstrapper calls see this configuration.
            Scope.MachineConfigScope = MachineConfigScope.ResolveMachineConfig(flash, config, Scope.UnitProvider,
                Scope.FileRepository.LocalRoot.Path, Scope.FileRepository.RemoteRoot.Path,
                overlay.OverlayedConfig.Components.OfType<MachineAttachmentConfig>());
            return Scope.MachineConfigScope;
        }

        public MachineConfigScope ResolveSimulated() => Resolve(Path.Combine(AppContext.BaseDirectory, "cncconfigs", "simulated.jdmconf"));

        public object Call(string method, params object[] args) => Call(Boot, method, args);

        /// <summary>
        /// Looks up by name alone, so an overloaded name throws AmbiguousMatchException;
        /// DoNotWrapExceptions lets callers catch the method's own exception type.
        /// </summary>
        public static object Call(Bootstrapper boot, string method, params object[] args) =>
            typeof(Bootstrapper).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(boot, BindingFlags.DoNotWrapExceptions, null, args, null);

        private void Set(string field, object value) =>
            typeof(Bootstrapper).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Boot, value);

        /// <summary>
        /// Picks the one static method with that name and argument count; Single throws on none or
        /// several.
        /// </summary>
        public static object CallInternal(string typeName, string method, params object[] args) =>
            typeof(Bootstrapper).Assembly.GetType(typeName, true).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length)
                .Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public sealed class ImmediateSchedulers : ISchedulerProvider
        {
            /// <summary>
            /// Dispatcher and Immediate run work inline on the calling thread, while Default runs
            /// it on the task pool.
            /// </summary>
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => TaskPoolScheduler.Default;
        }
    }
}
