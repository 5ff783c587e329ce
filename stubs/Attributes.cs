// Stand-in for the attributes UnityEngine gives to scripts' fields and methods (editor hints, no effect at run time).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TooltipAttribute : System.Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }
}
