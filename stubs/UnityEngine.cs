// Stand-in for Unity's engine (UnityEngine): objects, components, transforms, vectors, Mathf,
// Random, Time and the legacy Input, with only what MegaShop and the host's small flows use. Not Unity.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Component> live = new List<Component>();

        public string name;

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        /// <summary>The host's scene unload: no component stays live.</summary>
        public static void DestroyAll() => live.Clear();

        protected static void Register(Component component) => live.Add(component);
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public Transform transform { get; } = new Transform();

        /// <summary>Creates the component and calls its Awake at once, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            Register(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls the named method, private or not, on each component that has it.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToList())
                Call(component, methodName);
        }

        private static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Transform
    {
        public Transform parent { get; private set; }
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public void SetParent(Transform newParent) => parent = newParent;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Degrees about z, then x, then y, as Unity turns them.</summary>
        public static Quaternion Euler(float x, float y, float z) => About(0f, 1f, 0f, y) * About(1f, 0f, 0f, x) * About(0f, 0f, 1f, z);

        private static Quaternion About(float ax, float ay, float az, float degrees)
        {
            float half = degrees * System.MathF.PI / 360f, sin = System.MathF.Sin(half);
            return new Quaternion(ax * sin, ay * sin, az * sin, System.MathF.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + w t + u x t, where u is the vector part and t = 2 (u x v)
            var u = new Vector3(q.x, q.y, q.z);
            var t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => System.Math.Abs(f);
    }

    public static class Time
    {
        /// <summary>The seconds that the last frame took; the host sets its frame rate.</summary>
        public static float deltaTime { get; set; } = 1f / 60f;
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>An int from min up to max, max excluded.</summary>
        public static int Range(int min, int max) => max > min ? source.Next(min, max) : min;
    }

    public enum KeyCode { None, Keypad1, Keypad2 }

    public static class Input
    {
        /// <summary>True in the frame in which the host pressed that key on the keyboard.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            KeyControl control = key == KeyCode.Keypad1 ? Keyboard.current?.numpad1Key
                : key == KeyCode.Keypad2 ? Keyboard.current?.numpad2Key : null;
            return control != null && control.wasPressedThisFrame;
        }
    }
}
