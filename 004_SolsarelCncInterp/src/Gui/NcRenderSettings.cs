/*
 * Holds the render layer settings used to draw programs. Layers are keyed either by the fixed
 * rapid key or by an "attachment-N" key, and each layer is a reactive object with a display name,
 * visibility and ARGB colour. NcRenderSettings is a settings object holding an observable
 * collection of layers. Any addition or removal in that collection is raised as a Layers property
 * change, so observers of the whole object notice it. GetOrCreateLayer looks layers up by key and
 * adds a new one only when none matches, and the default attachment colours repeat over a fixed
 * palette.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;

namespace Solsarel.Cnc.Interp.Gui
{
    public static class NcRenderLayerKeys
    {
        public const string Rapid = "rapid";

        /// <summary>
        /// Attachment(3) gives "attachment-3". IsRenderLayerVisibleInUi depends on this prefix.
        /// </summary>
        public static string Attachment(int attachmentNumber)
        {
            return $"attachment-{attachmentNumber}";
        }
    }

    public class NcRenderLayerSettings
        : ReactiveObject
    {
        /// <summary>
        /// Leaves every field at its initializer: visible, with the default colour and null key and
        /// name.
        /// </summary>
        public NcRenderLayerSettings()
        {
        }

        public NcRenderLayerSettings(string key, string displayName, int colorArgb, bool isVisible = true)
        {
            Key = key;
            DisplayName = displayName;
            ColorArgb = colorArgb;
            IsVisible = isVisible;
        }

        private string key_;
        public string Key { get => key_; set => this.RaiseAndSetIfChanged(ref key_, value); }

        private string displayName_;
        public string DisplayName { get => displayName_; set => this.RaiseAndSetIfChanged(ref displayName_, value); }

        private bool isVisible_ = true;
        [System.ComponentModel.DefaultValue(true)]
        public bool IsVisible { get => isVisible_; set => this.RaiseAndSetIfChanged(ref isVisible_, value); }

        private int colorArgb_ = unchecked((int)0xFF000000);
        [System.ComponentModel.DefaultValue(unchecked((int)0xFF000000))]
        public int ColorArgb { get => colorArgb_; set => this.RaiseAndSetIfChanged(ref colorArgb_, value); }
    }

    public class NcRenderSettings
        : SettingsObject
    {
        private ObservableCollection<NcRenderLayerSettings> layers_;
        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so only the
        /// current collection raises Layers, and a replaced collection no longer raises it.
        /// </summary>
        public ObservableCollection<NcRenderLayerSettings> Layers { 
            get => layers_; 
            set 
            {
                var oldLayers = layers_;
                this.RaiseAndSetIfChanged(ref layers_, value);
                if (oldLayers != null)
                    oldLayers.CollectionChanged -= Layers_CollectionChanged;
                if (layers_ != null)
                    layers_.CollectionChanged += Layers_CollectionChanged;
            }
        }

        private void Layers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Layers));
        }

        /// <summary>
        /// Sets the settings identity and write-through persistence, then seeds the rapid and
        /// attachment-0 layers.
        /// </summary>
        public NcRenderSettings()
        {
            Version = 1;
            Category = "machine";
            Name = "nc-render";
            Type = SettingsType.Other;
            PersistanceType = SettingPersistanceType.WriteThrough;
            DisplayName = "NC Render Settings";

            Layers = new ObservableCollection<NcRenderLayerSettings>();
            GetOrCreateLayer(NcRenderLayerKeys.Rapid, "Rapids", GetDefaultRapidColor());
            GetOrCreateLayer(NcRenderLayerKeys.Attachment(0), "Attachment 0", GetDefaultAttachmentColor(0));
        }

        /// <summary>
        /// Throws on a blank key and recreates the collection if it is null. A layer with an
        /// exactly equal key is returned as is, and the name, colour and visibility arguments are
        /// then ignored. Keys stay unique as long as layers are added only through this method.
        /// </summary>
        public NcRenderLayerSettings GetOrCreateLayer(string key, string displayName, int colorArgb, bool isVisible = true)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Render layer key cannot be empty.", nameof(key));

            if (Layers == null)
                Layers = new ObservableCollection<NcRenderLayerSettings>();

            var existing = Layers.FirstOrDefault(x => x != null && x.Key == key);
            if (existing != null)
                return existing;

            var layer = new NcRenderLayerSettings(key, displayName, colorArgb, isVisible);
            Layers.Add(layer);
            return layer;
        }

        public static int GetDefaultAttachmentColor(int attachmentNumber)
        {
            var palette = new[]
            {
                unchecked((int)0xFF2563EB),
                unchecked((int)0xFFDC2626),
                unchecked((int)0xFF059669),
                unchecked((int)0xFF7C3AED),
                unchecked((int)0xFFEA580C),
                unchecked((int)0xFF0891B2),
                unchecked((int)0xFFDB2777),
                unchecked((int)0xFF65A30D)
            };

            // Eight colours repeat by attachment number: 9 gives index 1, and -3 gives index 3.
            // Math.Abs throws OverflowException for int.MinValue.
            var colorIndex = Math.Abs(attachmentNumber) % palette.Length;
            return palette[colorIndex];
        }

        public static int GetDefaultRapidColor()
        {
            return unchecked((int)0xFF6B7280);
        }

        public static bool IsRenderLayerVisibleInUi(NcRenderLayerSettings layer)
        {
            // The rapid key must match exactly. Attachment keys match by a case-insensitive
            // prefix, and a null layer or key returns false.
            return layer?.Key == NcRenderLayerKeys.Rapid ||
                   layer?.Key?.StartsWith("attachment-", StringComparison.OrdinalIgnoreCase) == true;
        }
    }
}
