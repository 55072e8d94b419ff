/*
 * Holds one shared, static descriptor that links the tube cut nest file description to the
 * .jdrnest extension.
 */
using Solsarel.Core.Files;
using System.Collections.Generic;

namespace Solsarel.Cnc.Cam {
	public class CamGlobalProperties {
		public static FileExtensionDescriptor TubeCutNestFileExtensionDescriptor = new FileExtensionDescriptor( "SOLSAREL Tube Cut Nest File", new List<string> { ".jdrnest" } );
	}
}
