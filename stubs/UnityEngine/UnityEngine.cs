// Stand-in for the Unity engine, which cannot run here: only the members that this project calls, over one scene list.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Removes the object from the scene list at once; Unity's Destroy takes any Object and
        /// defers the destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(GameObject gameObject) => GameObject.scene.Remove(gameObject);

        public static T[] FindObjectsOfType<T>() => GameObject.scene.SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public static readonly List<GameObject> scene = new List<GameObject>(); // every object in the scene
        public readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name);

        /// <summary>
        /// No Awake or OnEnable is called here, unlike Unity, which calls Awake during
        /// AddComponent; Start runs only when the host sends it.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Calls the method of that name on each component, private or not; an exception is logged, as the engine does
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToList())
            {
                try
                {
                    component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>
    /// There is no alpha channel here, unlike Unity's Color with r, g, b and a, whose
    /// three-argument constructor sets a to 1.
    /// </summary>
    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color black => new Color(0, 0, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color blue => new Color(0, 0, 1);
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Read from a running stopwatch on every call, so the value changes within a frame,
        /// whereas Unity's Time.time stays fixed for the whole frame.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds; // seconds since start
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max); // max left out
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
