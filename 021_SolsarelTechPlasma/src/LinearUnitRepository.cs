using Solsarel.Core;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using System;
using System.Linq;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// <para>Special repository that forces all <see cref="UnitDetail"/> added to this repository 
    /// to point to the static instances of <see cref="Unit"/>(s) as defined by <see cref="IUnitDetailProvider"/>.
    /// </para>
    /// <para>To enable the repository you must call <see cref="AssignStaticUnits(IUnitDetailProvider)"/>
    /// and provide the specific <see cref="IUnitDetailProvider"/> that provides the desired <see cref="UnitDetail"/>.
    /// </para>
    /// </summary>
    public class LinearUnitRepository : InMemoryUniqueEntityRepository<UnitDetail>
    {
        #region - Private Member Vars -
        /// <summary>
        /// While this is null, entries are stored as given; once it is set, every add is swapped
        /// for the matching system instance.
        /// </summary>
        private IUnitDetailProvider unitsProvider_;
        #endregion

        #region - Overrides -
        /// <summary>
        /// Every add or update goes through the swap, so the repository only ever holds provider
        /// instances once a provider is set.
        /// </summary>
        public override int AddOrUpdate(UnitDetail entity)
        {
            return base.AddOrUpdate(GetStaticUnitDetail(entity));
        }

        public override int AddCopy(UnitDetail entity)
        {
            return base.AddCopy(GetStaticUnitDetail(entity));
        }
        #endregion

        #region - Constructor -

        /// <summary>
        /// Create a Linear Unit repository that points to the specified System directed
        /// unit definition.
        /// </summary>
        /// <param name="unitsProvider">System Directed Unit Definition Source</param>
        public LinearUnitRepository(IUnitDetailProvider unitsProvider)
        {
            unitsProvider_ = unitsProvider;
        }
        #endregion

        #region - Support Functions -
        /// <summary>
        /// Returns a <see cref="System.Units"/> defined <see cref="UnitDetail"/> with the matching
        /// <see cref="UnitDetail.Abbreviation"/>.
        /// </summary>
        /// <param name="entity">Unit Detail to match on</param>
        /// <returns>System Definition Unit Detail</returns>
        /// <exception cref="ArgumentException">If no system instance of the specified unit was not found</exception>
        private UnitDetail GetStaticUnitDetail(UnitDetail entity)
        {
            _ = entity;
            if (unitsProvider_ != null)
            {
                // Matching uses the abbreviation, ignoring case and whitespace, and only provider
                // units of System type count, so a same-named custom unit never matches.
                UnitDetail match = unitsProvider_.GetAvailableUnits().FirstOrDefault(un => (entity.Abbreviation.CompareLowerNoWhitespace(un.Abbreviation)) && (un.UnitType == UnitDetailType.System));
                if (match != null) return match;
                // Throws when no system unit matches, which means a unit must be available from
                // the provider before it can be added.
                throw new ArgumentException("You must register units as available before using them in a repository.",
                    new ArgumentException($"Unit {entity.Name} does not have singleton reference"));
            }
            return entity;
        }

        /// <summary>
        /// Pass this repository a <see cref="System.Units"/> unit definition provider. This method will
        /// then convert all current repository entries into the <see cref="System.Units"/> defined instances
        /// and update the repository accordingly.
        /// </summary>
        /// <param name="unitProvider">System Units Provider</param>
        internal void AssignStaticUnits(IUnitDetailProvider unitProvider)
        {
            unitsProvider_ = unitProvider;
            // A snapshot is taken with ToArray because AddOrUpdate changes Entities while the loop
            // runs.
            foreach (UnitDetail unit in Entities.Items.ToArray())
            {
                // AddOrUpdate swaps the instance again, but the second lookup returns the same
                // system instance, so the result is unchanged.
                AddOrUpdate(GetStaticUnitDetail(unit));
            }
        }
        #endregion
    }
}
