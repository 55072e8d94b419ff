/*
 * Finds the unsaved-changes members by reflection on each call, so documents need no shared
 * interface. The workspace follows the flag through Observe, and the open and save handlers reset
 * it through Clear.
 */
using System;
using System.Reactive.Linq;
using System.Reflection;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// Reads and clears a document's unsaved-changes flag: the bool UnsavedChanges property and
    /// the IObservable&lt;bool&gt; UnsavedChangesObs that the repository documents carry. A
    /// document without them counts as saved.
    /// </summary>
    internal static class UnsavedChangesFlag
    {
        private const string FlagName = "UnsavedChanges";
        private const string ObsName = "UnsavedChangesObs";

        public static bool Get(object document)
        {
            // The pattern counts a missing property, a null value or false as saved.
            return document != null && FlagProperty(document)?.GetValue(document) is true;
        }

        public static void Clear(object document)
        {
            var property = FlagProperty(document);
            if (property != null && property.CanWrite)
            {
                property.SetValue(document, false);
            }
        }

        public static IObservable<bool> Observe(object document)
        {
            if (document == null) { return Observable.Return(false); }
            var obs = document.GetType().GetProperty(ObsName, BindingFlags.Public | BindingFlags.Instance)?.GetValue(document) as IObservable<bool>;
            // StartWith emits the current flag first, so a subscriber gets a value at once even
            // when the document's observable only reports later changes.
            return obs != null ? obs.StartWith(Get(document)) : Observable.Return(Get(document));
        }

        private static PropertyInfo FlagProperty(object document)
        {
            var property = document?.GetType().GetProperty(FlagName, BindingFlags.Public | BindingFlags.Instance);
            // A property with this name but another type is ignored, so Get reads false and Clear
            // does nothing.
            return property != null && property.PropertyType == typeof(bool) ? property : null;
        }
    }
}
