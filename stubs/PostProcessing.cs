// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): the behaviour on a camera and its
// profile's effects, switched on and off; nothing is rendered.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AmbientOcclusionModel : PostProcessingModel
    {
    }

    public class AntialiasingModel : PostProcessingModel
    {
    }

    public class PostProcessingProfile : Object
    {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
