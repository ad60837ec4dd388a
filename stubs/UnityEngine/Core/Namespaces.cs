// Engine namespaces that files import without using any of their types: an internal marker makes each namespace exist.
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.TestTools { internal static class NamespaceMarker { } }
