// Stand-in for the attributes UnityEngine gives to scripts' fields and methods (editor hints and the scene's serialization, no effect at run time),
// and for the EditorButton attribute of the editor extension of the same name (global namespace, as it ships).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TooltipAttribute : System.Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenuAttribute : System.Attribute
    {
        public readonly string menuItem;

        /// <summary>
        /// Unlike Unity's, this takes only the item name, with no validate flag or priority.
        /// </summary>
        public ContextMenuAttribute(string itemName) { menuItem = itemName; }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute
    {
    }
}

[System.AttributeUsage(System.AttributeTargets.Method)]
public class EditorButtonAttribute : System.Attribute
{
}
