/*
 * Produces PlasmaTechRepository instances, either fresh or loaded from a file, and makes each
 * result hold inch and millimeter length units from the injected unit provider. Create reads the
 * whole file as text and passes it to the injected IObjectSerializer, then assigns static units
 * and adds any of the two units that are missing. CreateDefault runs the same steps on an empty
 * repository but adds the units before assigning static units.
 */
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Units;
using System;
using System.IO;
using System.Linq;

namespace Solsarel.Tech.Plasma
{
    public class PlasmaTechRepositoryFactory : IFileSerializableObjectFactory<PlasmaTechRepository>
    {
        /// <summary>
        /// Both dependencies are required; passing null for either throws ArgumentNullException.
        /// </summary>
        public PlasmaTechRepositoryFactory(IUnitDetailProvider unitProvider, IObjectSerializer serializer)
        {
            unitProvider_ = unitProvider ?? throw new ArgumentNullException(nameof(unitProvider));
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));

            FileExtensionDescriptor = PlasmaTechGlobalProperties.PlasmaTechRepoFileExtensionDescriptor;
        }

        public FileExtensionDescriptor FileExtensionDescriptor { get; }

        public PlasmaTechRepository CreateDefault()
        {
            PlasmaTechRepository repo = new PlasmaTechRepository(unitProvider_);

            AddUnitToRepoByAbbreviation(repo, "in");
            AddUnitToRepoByAbbreviation(repo, "mm");
            repo.AssignStaticUnits(unitProvider_);

            return repo;
        }

        //this isn't necessarily the filename... sometimes it's the entire filepath too
        public PlasmaTechRepository Create(string filename)
        {
            // The argument goes straight to File.ReadAllText, so a relative name resolves against
            // the current directory and a missing file throws.
            string datajson = File.ReadAllText(filename);
            PlasmaTechRepository repo = serializer_.Deserialize<PlasmaTechRepository>(datajson);

            repo.AssignStaticUnits(unitProvider_);

            AddUnitToRepoByAbbreviation(repo, "in");
            AddUnitToRepoByAbbreviation(repo, "mm");

            return repo;
        }

        void AddUnitToRepoByAbbreviation(PlasmaTechRepository repo, string abbreviation)
        {
            // A unit is added only when no existing unit's abbreviation matches through
            // CompareLowerNoWhitespace, so a file that already lists "mm" keeps its own entry and
            // gains no duplicate.
            if (repo.LengthUnits.Entities.Items.FirstOrDefault(x => x.Abbreviation.CompareLowerNoWhitespace(abbreviation)) == default(UnitDetail))
            {
                repo.LengthUnits.AddOrUpdate(unitProvider_.GetUnitByAbbreviation(abbreviation));
            }
        }

        readonly IUnitDetailProvider unitProvider_;
        readonly IObjectSerializer serializer_;
    }
}
