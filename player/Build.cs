// What a scene file holds, made in code: objects, components, and the fields the scene would have set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Musync.Player
{
    /// <summary>
    /// Builds in code what a scene file would hold: objects, their components and the serialized
    /// fields the scene would set.
    /// </summary>
    public static class Build
    {
        /// <summary>A new object holding a new component; the scene's Awake comes after the builder.</summary>
        public static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        /// <summary>A component added beside others on the same object.</summary>
        public static T With<T>(this Component c) where T : Component { return c.gameObject.AddComponent<T>(); }

        /// <summary>A prefab: inactive in the scene, Instantiate gives active copies.</summary>
        public static T Prefab<T>(string name, params object[] lengths) where T : Component
        {
            return Fill(Engine.MakePrefab(new GameObject(name)).AddComponent<T>(), lengths);
        }

        /// <summary>
        /// Gives every field the scene would have set and the code leaves unset: objects of Unity's and the outside
        /// products' types, made as children named after the field (arrays as field[i]; their lengths given as
        /// name, length pairs, else empty), sprites and materials named after the field, "" for strings.
        /// Fields of the game's own types are linked by the builder.
        /// </summary>
        public static T Fill<T>(T c, params object[] lengths) where T : Component
        {
            var sizes = new Dictionary<string, int>();
            // Lengths come as name, length pairs. An odd last element is ignored, and a repeated
            // name keeps its last length.
            for (int i = 0; i + 1 < lengths.Length; i += 2) sizes[(string)lengths[i]] = (int)lengths[i + 1];
            // Walks from the concrete type up to the first Unity base class, one declared level at
            // a time. Inherited fields are filled once, and Unity's own fields are never filled.
            for (var type = c.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only serialized fields are filled, meaning public or [SerializeField].
                    // Readonly fields and any field already holding a value stay as they are.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsInitOnly || f.GetValue(c) != null) continue;
                    if (f.FieldType == typeof(string)) f.SetValue(c, "");
                    else if (f.FieldType.IsArray)
                    {
                        var element = f.FieldType.GetElementType();
                        // A field with no length given gets an empty array, not null.
                        sizes.TryGetValue(f.Name, out int n);
                        var array = Array.CreateInstance(element, n);
                        // Elements are named like "slots[2]". A type Make cannot build leaves that
                        // slot null.
                        for (int i = 0; i < n; i++) array.SetValue(Make(element, f.Name + "[" + i + "]", c), i);
                        f.SetValue(c, array);
                    }
                    else
                    {
                        var value = Make(f.FieldType, f.Name, c);
                        if (value != null) f.SetValue(c, value);
                    }
                }
            return c;
        }

        /// <summary>
        /// Returns null for anything it cannot build, so the caller leaves the field unset.
        /// </summary>
        static object Make(Type type, string name, Component owner)
        {
            // Any type outside the assembly that defines GameObject yields null, leaving the field
            // for the builder to link.
            if (type.Assembly != typeof(GameObject).Assembly) return null;
            if (type == typeof(GameObject)) return Child(name, owner);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(name, owner).transform;
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var go = Child(name, owner);
                // A Selectable gets an Image on its object first.
                if (typeof(Selectable).IsAssignableFrom(type)) go.AddComponent<Image>();
                return go.AddComponent(type);
            }
            if (type == typeof(Sprite)) return new Sprite(name);
            // Other Unity objects need a concrete type with a public parameterless constructor.
            // They are named after the field.
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var o = (UnityEngine.Object)Activator.CreateInstance(type);
                o.name = name;
                return o;
            }
            return null;
        }

        /// <summary>
        /// The new object is always parented under the owner.
        /// </summary>
        static GameObject Child(string name, Component owner)
        {
            var go = new GameObject(name);
            go.transform.parent = owner.transform;
            return go;
        }
    }
}
