/*
 * Wraps a sequence of parameter changes; a null sequence throws, while an empty one is accepted.
 */
namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;

    public class NcParameterCommand
    {
        public NcParameterCommand(IEnumerable<NcParameter> parameterChanges)
        {
            this.ParameterChanges = parameterChanges ?? throw new System.ArgumentNullException(nameof(parameterChanges));
        }

        public IEnumerable<NcParameter> ParameterChanges { get; }
    }
}
