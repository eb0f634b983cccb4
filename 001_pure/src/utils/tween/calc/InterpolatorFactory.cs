/*
 * Keeps one process-wide table from value type to its default interpolator. The static constructor
 * fills it for int, float, Rect, Color, Vector2, Vector3 and Vector4, and Register can add more.
 * Lookups go through Get, either typed or by System.Type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.tween.calc
{
    public static class InterpolatorFactory
    {
        private static Dictionary<Type, object> factory;

        static InterpolatorFactory()
        {
            factory = new Dictionary<Type, object>();
            Register<int>(IntInterpolator.instance);
            Register<float>(FloatInterpolator.instance);
            Register<Rect>(RectInterpolator.instance);
            Register<Color>(ColorInterpolator.instance);
            Register<Vector2>(Vector2Interpolator.instance);
            Register<Vector3>(Vector3Interpolator.instance);
            Register<Vector4>(Vector4Interpolator.instance);
        }

        public static Interpolator<T> Get<T>()
        {
            // Always asks Get to throw when the type is missing, so a null result never reaches
            // the cast.
            return (Interpolator<T>)Get(typeof(T), true);
        }

        public static object Get(Type type, bool throwOnNotFound)
        {
            if (type == null)
            {
                throw new ArgumentNullException("", "You must provide a System Type value");
            }

            // With throwOnNotFound false, a missing type leaves instance null and null is
            // returned.
            if (!factory.TryGetValue(type, out var instance) && throwOnNotFound)
            {
                throw new KeyNotFoundException(string.Format("There is no default interpolator defined for type '{0}'", type.Name));
            }

            return instance;
        }

        public static void Register<T>(Interpolator<T> interpolator)
        {
            // Dictionary.Add throws on a type already present, so the built-in entries cannot be
            // replaced through this.
            factory.Add(typeof(T), interpolator);
        }
    }
}
