/*
 * Maps model types to editor types and builds an editor by activating the registered type with the
 * args' common services, so each registered editor needs a public constructor that accepts
 * PlasmaTechEditingVmCommonServices. Lookup uses the model's exact runtime type, so a subtype of a
 * registered model finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Solsarel.Core.Factory;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Builds the editor registered for a model type. RegisterGenericTypes registers every concrete
    /// PlasmaTechEditableVmBase&lt;T&gt; of an assembly as the editor of its T.
    /// </summary>
    public class PlasmaTechEditingVmFactory : IFactory<IPlasmaTechEditingVm, PlasmaTechEditingVmFactoryArgs>
    {
        private readonly Dictionary<Type, Type> vmTypes_ = new Dictionary<Type, Type>();

        public void RegisterGenericTypes(Assembly assembly)
        {
            // Only concrete, closed classes qualify; the walk up the base chain stops at the
            // nearest PlasmaTechEditableVmBase<T>, so a class that derives from another editor is
            // registered for the same model.
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(PlasmaTechEditableVmBase<>))
                    {
                        Register(baseType.GetGenericArguments()[0], type);
                        break;
                    }
                }
            }
        }

        public void Register(Type modelType, Type vmType)
        {
            // The first registration of a model type wins and later ones are ignored silently, so
            // the order of the calls decides which editor is built.
            if (!vmTypes_.ContainsKey(modelType))
            {
                vmTypes_.Add(modelType, vmType);
            }
        }

        public IPlasmaTechEditingVm Create(PlasmaTechEditingVmFactoryArgs arg)
        {
            if (arg == null)
                throw new ArgumentNullException(nameof(arg));

            // An unregistered model type throws NotSupportedException.
            var vmType = GetRegisteredReturnType(arg.GetFactoryType()) ?? throw new NotSupportedException();
            return (IPlasmaTechEditingVm)Activator.CreateInstance(vmType, arg.CommonServices);
        }

        public Type GetRegisteredReturnType(Type type) => vmTypes_.TryGetValue(type, out var vmType) ? vmType : null;
    }
}
