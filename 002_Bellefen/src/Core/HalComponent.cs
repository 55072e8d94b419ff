using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    /// <summary>
    /// A HAL remote component: a named set of pins kept in step with the controller by the HAL
    /// remote service. Synced is true once the controller's reply to the last bind has been
    /// applied. An autoReady component is created by the controller when bound; any other must
    /// already exist in the controller's HAL configuration.
    /// </summary>
    public class HalComponent : NotifierBase
    {
        private readonly SourceList<HalPin> pins_ = new SourceList<HalPin>();
        private bool synced_;

        public HalComponent(string name, bool autoReady = false, IEnumerable<HalPin> pins = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            AutoReady = autoReady;
            if (pins != null)
                foreach (var pin in pins)
                    AddHalPin(pin);
        }

        public string Name { get; }

        public bool AutoReady { get; }

        public IObservableList<HalPin> Pins => pins_.AsObservableList();

        public bool Synced
        {
            get => synced_;
            set => RaiseAndSetIfChanged(ref synced_, value);
        }

        protected void AddHalPin(HalPin pin)
        {
            if (pin == null)
                throw new ArgumentNullException(nameof(pin));
            pin.ComponentName = Name;
            pins_.Add(pin);
        }

        /// <summary>
        /// Applies a component message: each pin it names (by HAL name or short name) takes its
        /// handle and, if an input, its value. Pins it does not name are left as they are.
        /// </summary>
        internal void UpdateFromPb(Pb.Component pb)
        {
            var pins = pins_.Items.ToList();
            foreach (var pbPin in pb.Pins)
            {
                var pin = pins.FirstOrDefault(p => p.HalName == pbPin.Name || p.Name == pbPin.Name);
                pin?.UpdateFromPb(pbPin);
            }
        }

        /// <summary>
        /// The bind request: the component with every pin as declared here.
        /// </summary>
        internal Pb.Component GetBindPbComponent()
        {
            var pb = new Pb.Component { Name = Name, NoCreate = !AutoReady };
            foreach (var pin in pins_.Items)
                pb.Pins.Add(pin.GetPbBindPin());
            return pb;
        }
    }
}
