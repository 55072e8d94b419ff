/*
 * Declares the controller through which plasma cut-setting choices are made. It offers an
 * observable list of available choices for each step: units, material, process, thickness,
 * quality, gases and consumable groups. Gases and consumable groups also have lists of unavailable
 * entries. There is one select method per step, a method to apply a full selection at once, and
 * methods that assign a setting or material profile directly.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Units;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
    public interface IPlasmaTechSelectionController : IPlasmaTechSelectionProvider, INotifyPropertyChanged
    {
        #region Public Properties
        PlasmaTechRepository Repository { get; }
        IObservableList<UnitDetail> AvailableLinearUnits { get; }
        IObservableList<Material> AvailableMaterials { get; }
        IObservableList<PlasmaProcess> AvailableProcesses { get; }
        IObservableList<MaterialThicknessWrapper> AvailableThicknesses { get; }
        IObservableList<PlasmaQualityWrapper> AvailableQualities { get; }
        IObservableList<Gas> AvailablePlasmaGases { get; }
        IObservableList<Gas> UnavailablePlasmaGases { get; }
        IObservableList<Gas> AvailableShieldGases { get; }
        IObservableList<Gas> UnavailableShieldGases { get; }
        IObservableList<ConsumableGroup> AvailableConsumableGroups { get; }
        IObservableList<ConsumableGroup> UnavailableConsumableGroups { get; }

        #endregion
        #region Public Methods
        void SelectMaterial(Material m);
        void SelectLinearUnits(UnitDetail unit);
        void SelectThickness(MaterialThicknessWrapper t);
        void SelectConsumableGroup(ConsumableGroup group);
        void SelectProcess(PlasmaProcess proc);
        void SelectPlasmaGas(Gas gas);
        void SelectShieldGas(Gas gas);
        void SelectQuality(PlasmaQualityWrapper quality);
        /// <summary>
        /// Applies a complete selection state in one call instead of step by step.
        /// </summary>
        void SelectMany(PlasmaTechSelectionState selections);

        /// <summary>
        /// Takes a cut setting together with the linear units that its values are expressed in.
        /// </summary>
        void AssignCustomSetting(CutSetting setting, UnitDetail settingLinearUnits);
        void AssignMaterialProfile(MaterialProfileType profile);
        bool AssignSettingFromReference(PlasmaEntryReference reference);
        #endregion
    }
}
