/*
 * Keeps settings objects in memory by scope and type and mirrors each one to its own JSON file.
 * Registering a type loads the file into a fresh instance and holds it, and adding an object holds
 * it and writes it. Holding an object also subscribes to its Changed stream, so every property
 * change writes the file again; releasing it ends that subscription. One lock guards the scope
 * tables and the subscriptions, and change callbacks take the same lock, so a save never runs
 * alongside another operation. A scope must be registered before anything is held in it.
 */
namespace Solsarel.Cnc.Core.Settings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ReactiveUI;
    using Serilog;
    using Solsarel.Core;

    /// <summary>
    /// Settings objects kept by type in named scopes. Each object lives in its own file,
    /// root/[scope/][category/]name.jdso, where root is the per-machine root for
    /// <see cref="SettingsType.PerComponent"/> settings and the per-user root otherwise. Registering
    /// a type loads its file; adding an object writes it; every change the object announces writes
    /// it again.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        public const string FileExtension = ".jdso";

        private static readonly ILogger log_ = Log.ForContext<SettingsManager>();

        private readonly IObjectSerializer serializer_;
        /// <summary>
        /// Guards scopes_, scopeOrder_ and saving_.
        /// </summary>
        private readonly object sync_ = new object();

        /// <summary>Scopes in registration order; the global scope ("") first.</summary>
        private readonly List<string> scopeOrder_ = new List<string> { string.Empty };
        /// <summary>
        /// The global scope is stored under "", so null and "" name the same scope everywhere.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Type, SettingsObject>> scopes_ =
            new Dictionary<string, Dictionary<Type, SettingsObject>> { [string.Empty] = new Dictionary<Type, SettingsObject>() };

        /// <summary>Change subscriptions of the held objects.</summary>
        private readonly Dictionary<SettingsObject, IDisposable> saving_ =
            new Dictionary<SettingsObject, IDisposable>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// The default roots are Solsarel/Mint under the roaming per-user application data folder
        /// and under the folder shared by all users.
        /// </summary>
        public SettingsManager(IObjectSerializer serializer)
            : this(serializer, BuildPerUserRootPath(), BuildPerMachineRootPath())
        {
        }

        public SettingsManager(IObjectSerializer serializer, string perUserRootPath, string perMachineRootPath)
        {
            // The null checks come first because WithSeparator would otherwise fail on a null
            // path.
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));
            PerUserRootPath = WithSeparator(perUserRootPath ?? throw new ArgumentNullException(nameof(perUserRootPath)));
            PerMachineRootPath = WithSeparator(perMachineRootPath ?? throw new ArgumentNullException(nameof(perMachineRootPath)));
        }

        public string PerUserRootPath { get; }

        public string PerMachineRootPath { get; }

        public static string BuildPerUserRootPath()
        {
            return WithSeparator(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Solsarel", "Mint"));
        }

        public static string BuildPerMachineRootPath()
        {
            return WithSeparator(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Solsarel", "Mint"));
        }

        public void RegisterSettingsScope(string scopeName)
        {
            lock (sync_)
            {
                // Registering a scope that already exists changes nothing, so scopeOrder_ keeps
                // the order of first registration.
                var key = scopeName ?? string.Empty;
                if (!scopes_.ContainsKey(key))
                {
                    scopes_[key] = new Dictionary<Type, SettingsObject>();
                    scopeOrder_.Add(key);
                }
            }
        }

        public void RegisterSettingsObjectType(Type type, string scopeName = null)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            lock (sync_)
            {
                var scope = GetScope(scopeName);
                // A type counts as registered only while an object is held, so a call whose file
                // was missing or unreadable tries the file again next time.
                if (scope.ContainsKey(type))
                {
                    return;
                }

                // A fresh object gives the name, category, root and current layout version.
                var current = (SettingsObject)Activator.CreateInstance(type);
                // Activator.CreateInstance needs a public parameterless constructor, and any type
                // that is not a SettingsObject fails the cast; both errors are raised outside
                // Load's try and reach the caller.
                var loaded = Load(type, current, GetSettingsFilePath(current, scopeName));
                if (loaded != null)
                {
                    // Unlike AddSettingsObject, a loaded object is not written back until it
                    // changes.
                    Hold(scope, loaded, scopeName);
                }
            }
        }

        public SettingsObject GetSettingsObject(Type type, string forceScopeName = null)
        {
            lock (sync_)
            {
                // The scope name is used as given, so "" selects the global scope, while null
                // searches every scope.
                if (forceScopeName != null)
                {
                    return scopes_.TryGetValue(forceScopeName, out var scope) && scope.TryGetValue(type, out var found) ? found : null;
                }

                // The global scope first, then the newest machine scope.
                foreach (var key in scopeOrder_.Take(1).Concat(scopeOrder_.Skip(1).Reverse()))
                {
                    // With scopes registered as "", "A", "B", the search visits "", "B", "A" and
                    // returns the first match.
                    if (scopes_[key].TryGetValue(type, out var found))
                    {
                        return found;
                    }
                }
                return null;
            }
        }

        public void AddSettingsObject(SettingsObject settings, string scopeName = null)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            lock (sync_)
            {
                var scope = GetScope(scopeName);
                if (scope.TryGetValue(settings.GetType(), out var previous) && !ReferenceEquals(previous, settings))
                {
                    // Stops the replaced instance from writing, so only the new object saves this
                    // file.
                    Release(previous);
                }
                Hold(scope, settings, scopeName);
                // Written at once, even before any change, so the file reflects the object held.
                Save(settings, GetSettingsFilePath(settings, scopeName));
            }
        }

        public void RemoveSettingsObject(SettingsObject settings, string scopeName = null)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            lock (sync_)
            {
                if (scopes_.TryGetValue(scopeName ?? string.Empty, out var scope) &&
                    scope.TryGetValue(settings.GetType(), out var held) && ReferenceEquals(held, settings))
                {
                    // A different instance of the same type is left in place, but Release still
                    // ends any save subscription of the given object.
                    scope.Remove(settings.GetType());
                }
                Release(settings);
            }
        }

        public bool SaveSettingAs(SettingsObject settings, string path)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            lock (sync_)
            {
                // The object is not held, and later changes are not written to this path.
                return Save(settings, path);
            }
        }

        /// <summary>
        /// The file a settings object is kept in within a scope; blank scope and category are left
        /// out.
        /// </summary>
        public string GetSettingsFilePath(SettingsObject settings, string scopeName)
        {
            // Example: a PerComponent object named Limits in category Torch within scope Cell1 is
            // kept at PerMachineRootPath/Cell1/Torch/Limits.jdso.
            string branch = settings.Type == SettingsType.PerComponent ? PerMachineRootPath : PerUserRootPath;
            if (!string.IsNullOrWhiteSpace(scopeName))
                branch = Path.Combine(branch, scopeName);
            if (!string.IsNullOrWhiteSpace(settings.Category))
                branch = Path.Combine(branch, settings.Category);
            return Path.Combine(branch, settings.Name + FileExtension);
        }

        private Dictionary<Type, SettingsObject> GetScope(string scopeName)
        {
            if (!scopes_.TryGetValue(scopeName ?? string.Empty, out var scope))
            {
                // The message shows the name as passed, so the global scope never reaches this
                // throw.
                throw new InvalidOperationException($"Settings scope '{scopeName}' is not registered.");
            }
            return scope;
        }

        private void Hold(Dictionary<Type, SettingsObject> scope, SettingsObject settings, string scopeName)
        {
            // Replaces any object of the same type in this scope. saving_ compares by reference,
            // so one instance gets one subscription.
            scope[settings.GetType()] = settings;
            if (!saving_.ContainsKey(settings))
            {
                // Save failures inside the callback are only logged, and nothing is retried.
                saving_[settings] = settings.Changed.Subscribe(_ =>
                {
                    lock (sync_)
                    {
                        Save(settings, GetSettingsFilePath(settings, scopeName));
                    }
                });
            }
        }

        private void Release(SettingsObject settings)
        {
            // Removing an object that has no subscription does nothing.
            if (saving_.Remove(settings, out var subscription))
            {
                subscription.Dispose();
            }
        }

        /// <summary>
        /// Reads a stored object. A file of an older layout is read as far as it still fits and then
        /// carries the current version; a file of a newer layout, or one that cannot be read, is
        /// not loaded, so the caller starts from defaults.
        /// </summary>
        private SettingsObject Load(Type type, SettingsObject current, string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var json = JObject.Parse(File.ReadAllText(path));
                // A file without a Version counts as 0. Example: with current version 3, a file of
                // version 2 is loaded and one of version 4 is skipped.
                int fileVersion = json.Value<int?>(nameof(SettingsObject.Version)) ?? 0;
                if (fileVersion > current.Version)
                {
                    log_.Warning("Settings file {Path} has version {FileVersion}, newer than {Version}; not loaded", path, fileVersion, current.Version);
                    return null;
                }

                // Collections created by the constructor are replaced by the stored ones, not added to.
                var reader = JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                // Reading uses Json.NET directly, while Save writes through serializer_.
                var loaded = (SettingsObject)json.ToObject(type, reader);
                // The next save then writes the current version, so an older file is upgraded the
                // first time it is saved.
                loaded.Version = current.Version;
                return loaded;
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidCastException || ex is ArgumentException)
            {
                log_.Warning(ex, "Settings file {Path} could not be loaded", path);
                return null;
            }
        }

        private bool Save(SettingsObject settings, string path)
        {
            try
            {
                // GetFullPath makes a bare file name resolve against the current directory, so a
                // directory always exists to create; CreateDirectory does nothing when it already
                // exists.
                var directory = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(directory);
                File.WriteAllText(path, serializer_.SerializeObject(settings));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException || ex is ArgumentException || ex is NotSupportedException)
            {
                log_.Warning(ex, "Settings could not be saved to {Path}", path);
                return false;
            }
        }

        private static string WithSeparator(string path)
        {
            // "/" is appended even on Windows, where Path.Combine and the file APIs accept either
            // separator.
            return path.EndsWith("/") || path.EndsWith("\\") ? path : path + "/";
        }
    }
}
