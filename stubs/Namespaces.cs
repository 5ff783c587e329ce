// Stand-in for the Unity-side namespaces that the game's files import without using any of their types
// (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Profiling, UnityEngine.SocialPlatforms, DOTween's DG.Tweening):
// a namespace only exists in C# through a type, so each holds one internal marker.
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace UnityEngine.EventSystems { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class NamespaceMarker { } }
namespace DG.Tweening { internal static class NamespaceMarker { } }
