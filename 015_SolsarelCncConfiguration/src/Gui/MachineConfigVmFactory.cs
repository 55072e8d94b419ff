using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// The model-to-view-model map of the machine config editors: each component config type is
    /// mapped to the editor deriving from <see cref="MachineEditableVmBase{T}"/> for it, and the
    /// main config (or its view model type) to a <see cref="MachineMainConfigVm"/> that uses this
    /// factory for its components. An unmapped type gives null.
    /// </summary>
    public class MachineConfigVmFactory : IModelVmFactory<IMachineConfigVm>, IModelVmFactory<MachineMainConfigVm>
    {
        private readonly Dictionary<Type, Func<EditingVmCommonServices, IMachineConfigVm>> creators_ = new Dictionary<Type, Func<EditingVmCommonServices, IMachineConfigVm>>();

        private readonly List<MachineComponentTypeDescriptor> componentTypes_ = new List<MachineComponentTypeDescriptor>();

        /// <summary>
        /// The component types that have an editor, offered by the main config editor for adding.
        /// </summary>
        public IReadOnlyList<MachineComponentTypeDescriptor> ComponentTypes => componentTypes_.AsReadOnly();

        public MachineConfigVmFactory()
        {
            RegisterGenericTypes(typeof(MachineConfigVmFactory).Assembly);
        }

        /// <summary>
        /// Maps every component config type of the assembly to its editor, built with the common
        /// services alone.
        /// </summary>
        public void RegisterGenericTypes(Assembly assembly)
        {
            foreach (var vmType in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IMachineConfigVm).IsAssignableFrom(t)))
            {
                var modelType = GetEditedModelType(vmType);
                var ctor = vmType.GetConstructor(new[] { typeof(EditingVmCommonServices) });
                if (modelType == null || ctor == null || !typeof(IMachineComponentConfig).IsAssignableFrom(modelType))
                    continue;

                Register(modelType, services => (IMachineConfigVm)ctor.Invoke(new object[] { services }));
            }
        }

        public void Register(Type modelType, Func<EditingVmCommonServices, IMachineConfigVm> creator)
        {
            if (!creators_.ContainsKey(modelType))
                componentTypes_.Add(new MachineComponentTypeDescriptor(modelType, GetDisplayName(modelType)));
            creators_[modelType] = creator;
        }

        public IMachineConfigVm Create(Type modelType, EditingVmCommonServices services)
        {
            if (modelType == typeof(MachineMainConfig) || modelType == typeof(MachineMainConfigVm))
                return new MachineMainConfigVm(services, this, ComponentTypes);

            return creators_.TryGetValue(modelType, out var creator) ? creator(services) : null;
        }

        MachineMainConfigVm IModelVmFactory<MachineMainConfigVm>.Create(Type modelType, EditingVmCommonServices services)
        {
            return new MachineMainConfigVm(services, this, ComponentTypes);
        }

        private static Type GetEditedModelType(Type vmType)
        {
            for (var t = vmType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MachineEditableVmBase<>))
                    return t.GetGenericArguments()[0];
            }

            return null;
        }

        /// <summary>
        /// The title of the type's default config, else the type name.
        /// </summary>
        private static string GetDisplayName(Type modelType)
        {
            var getDefault = modelType.GetMethod("GetDefaultConfig", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes);
            var title = (getDefault?.Invoke(null, null) as IMachineComponentConfig)?.ComponentConfigTitle;
            return string.IsNullOrEmpty(title) ? modelType.Name : title;
        }
    }
}
