// Stand-in for TMPro.TextMeshPro (TextMesh Pro's text in the 3D scene): the text and its settings, kept as set;
// nothing is drawn.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public bool enableCulling { get; set; }
        public UnityEngine.Material fontMaterial { get; set; }
    }
}
