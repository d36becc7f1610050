// Stand-in for the Unity engine: plain classes with only the members that the plugin uses.
namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave
    }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // The engine's truth test: true for a live object.
        public static implicit operator bool(Object obj) => obj is not null;
    }

    public class ScriptableObject : Object { }

    public class Transform : Object
    {
        public Transform parent { get; set; }
    }

    public class GameObject : Object
    {
        public Transform transform { get; } = new Transform();
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; } = new GameObject();
    }
}
