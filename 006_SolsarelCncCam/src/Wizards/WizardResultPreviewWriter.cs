/*
 * Accepts the parameter services but keeps nothing. Every call to CommitPreview throws
 * InvalidOperationException, so no preview values are written.
 */
using System;
using System.Collections.Generic;
using Solsarel.Cnc.Interp;

namespace Solsarel.Cnc.Cam.Wizards
{
	internal sealed class WizardResultPreviewWriter
	{
		public WizardResultPreviewWriter(INcParameterProvider parameterProvider, Solsarel.Core.Command.ICommandHandler<NcParameterCommand> parameterHandler)
		{
		}

		public void CommitPreview(int routineId, int returnCode, IEnumerable<double> values)
		{
			throw new InvalidOperationException("Wizard result preview output is only available in DEBUG builds.");
		}
	}
}
