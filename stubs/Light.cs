// Stand-in for UnityEngine.Light and ReflectionProbe (with UnityEngine.Rendering's ReflectionProbeMode,
// ReflectionProbeRefreshMode and ReflectionProbeTimeSlicingMode): their settings, kept as set; nothing is lit or rendered.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1 }

    /// <summary>
    /// Unity also defines EveryFrame = 1; this stub has no such mode.
    /// </summary>
    public enum ReflectionProbeRefreshMode { OnAwake = 0, ViaScripting = 2 }

    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1 }
}

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public int cullingMask { get; set; } = -1;
    }

    public class ReflectionProbe : Behaviour
    {
        private static int s_LastRenderId;

        public Rendering.ReflectionProbeMode mode { get; set; } = Rendering.ReflectionProbeMode.Baked;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get; set; } = Rendering.ReflectionProbeRefreshMode.OnAwake;
        public Rendering.ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; } = Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        public int cullingMask { get; set; } = -1;

        // A render request: nothing is drawn; its id is returned, as Unity does
        public int RenderProbe() { return ++s_LastRenderId; }
    }
}
