// Stand-in for Unity's object model (UnityEngine.Object, Component, Behaviour, MonoBehaviour, Transform): plain objects, no engine behind them.
namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class Component : Object
    {
        public Transform transform { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;

        public Transform() { transform = this; }
    }
}
