// Stand-in for Unity's scene objects (UnityEngine is not here): a plain list of live game objects,
// components kept per object, no rendering.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Quad }

    public class Object
    {
        public string name;

        /// <summary>
        /// Removes the object at once, where Unity's Destroy waits until the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) GameObject.live.Remove(go);
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            live.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>The first live object with this name, or null.</summary>
        public static GameObject Find(string name) => live.Find(g => g.name == name);

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this, name = name };
            components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in components)
                if (c is T t) return t;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }
    public class Collider : Component { }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a shader of that name, where Unity's Shader.Find gives null when no such
        /// shader exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color;

        public Material(Shader shader) { this.shader = shader; }
    }
}
