// Stand-in for the Unity engine: game objects, transforms and the few value types that
// InventoryControls and its host call. Nothing is rendered; the host drives the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum KeyCode
{
    None, Return, Q, G, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus,
    LeftShift, LeftControl, RightControl, LeftAlt, RightAlt,
    LeftCommand, LeftWindows, RightCommand, RightWindows, Mouse0, Mouse1, Mouse2, Mouse3, Mouse4
}

public static class Time
{
    /// <summary>
    /// A settable field in this stub; in Unity, Time.time is read-only.
    /// </summary>
    public static float time;
}

public static class Mathf
{
    public static float Abs(float value) => Math.Abs(value);

    public static float Min(float a, float b) => Math.Min(a, b);

    /// <summary>
    /// Uses a fixed tolerance of 1e-5. Unity scales its tolerance with the larger magnitude of the
    /// two values.
    /// </summary>
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => default;
}

public record struct Vector3(float x, float y, float z)
{
    public Vector3(float x, float y) : this(x, y, 0f)
    {
    }

    public static Vector3 zero => default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

public record struct Color(float r, float g, float b, float a);

public struct Rect
{
    public float xMin, yMin, xMax, yMax;

    public Rect(float x, float y, float width, float height)
    {
        xMin = x;
        yMin = y;
        xMax = x + width;
        yMax = y + height;
    }

    public float width => xMax - xMin;
    public float height => yMax - yMin;
}

public class Object
{
    private static int _lastId;
    private readonly int _id = ++_lastId;
    public string name;

    public int GetInstanceID() => _id;

    // Destroying a game object sends it OnDestroy and takes it out of its parent.
    public static void Destroy(Object obj)
    {
        // This happens immediately and the components stay reachable. Unity defers destruction to
        // the end of the frame.
        if (obj is GameObject gameObject)
        {
            gameObject.SendMessage("OnDestroy");
            gameObject.transform.SetParent(null);
        }
    }
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<RectTransform>();
    }

    public Transform transform { get; }

    // As in the engine, a new component gets its Awake at once.
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        _components.Add(component);
        Send(component, "Awake");
        return component;
    }

    /// <summary>
    /// A method missing from a component is skipped silently. Unity's default SendMessage reports
    /// an error when no receiver exists.
    /// </summary>
    public void SendMessage(string methodName)
    {
        foreach (Component component in _components.ToArray())
        {
            Send(component, methodName);
        }
    }

    internal void Collect<T>(List<T> found)
    {
        found.AddRange(_components.OfType<T>());
        foreach (Transform child in transform.Children)
        {
            child.gameObject.Collect(found);
        }
    }

    private static void Send(Component component, string methodName)
    {
        component.GetType()
            .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(component, null);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T[] GetComponentsInChildren<T>()
    {
        var found = new List<T>();
        gameObject.Collect(found);
        return found.ToArray();
    }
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
    internal readonly List<Transform> Children = new List<Transform>();
    public Vector3 localPosition;
    private Transform _parent;

    public int childCount => Children.Count;

    public Vector3 position
    {
        // Only parent offsets are added here; no rotation or scale is applied, unlike Unity.
        get => _parent == null ? localPosition : _parent.position + localPosition;
        set => localPosition = _parent == null ? value : value - _parent.position;
    }

    public void SetParent(Transform value)
    {
        _parent?.Children.Remove(this);
        _parent = value;
        value?.Children.Add(this);
    }
}

// Pivot in the middle: rect and corners are sizeDelta around the position.
public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta;

    public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        corners[0] = position + new Vector3(r.xMin, r.yMin);
        corners[1] = position + new Vector3(r.xMin, r.yMax);
        corners[2] = position + new Vector3(r.xMax, r.yMax);
        corners[3] = position + new Vector3(r.xMax, r.yMin);
    }
}
