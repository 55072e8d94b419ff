// Stand-in for namespaces of the devDept library that parts 001, 016 and 018 import with a using
// directive but take no type from. A namespace exists only with a type in it, so each holds this
// internal marker; what the library keeps there is not stood in for.
namespace devDept.Velsadex.Control { internal static class NamespaceMarker { } }

namespace devDept.Velsadex.Headers { internal static class NamespaceMarker { } }

namespace devDept.Velsadex.Labels { internal static class NamespaceMarker { } }

namespace devDept.Metrology { internal static class NamespaceMarker { } }

namespace devDept.Offscreen { internal static class NamespaceMarker { } }
