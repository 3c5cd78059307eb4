// Stand-in for the engine: namespaces that the program imports but takes nothing from. A namespace exists
// only with a type in it, so each holds one internal type.
namespace EcEni { internal static class NamespaceMarker { } }
namespace EcEniEngineUtility { internal static class NamespaceMarker { } }
namespace EcSerializer { internal static class NamespaceMarker { } }
namespace EcCore.Statemachine { internal static class NamespaceMarker { } }
namespace EcCore.Settings { internal static class NamespaceMarker { } }
namespace EcCore.Source { internal static class NamespaceMarker { } }
namespace EcCore.SourceScript { internal static class NamespaceMarker { } }
namespace EcCore.SourceScript.Variable_Owner { internal static class NamespaceMarker { } }
namespace EcCore.SourceScript.Expert_Mode { internal static class NamespaceMarker { } }
namespace EcCore.Resources { internal static class NamespaceMarker { } }
namespace EcCore.Properties { internal static class NamespaceMarker { } }
namespace EcCore.EcSlaveEsi { internal static class NamespaceMarker { } }
namespace EcBase.Extension { internal static class NamespaceMarker { } }
namespace EcBase.Config { internal static class NamespaceMarker { } }
namespace EcResources.ViewModel { internal static class NamespaceMarker { } }
namespace EcResources.POU { internal static class NamespaceMarker { } }
namespace EcResources.Files { internal static class NamespaceMarker { } }
namespace EcResources.ExtFuncs { internal static class NamespaceMarker { } }
