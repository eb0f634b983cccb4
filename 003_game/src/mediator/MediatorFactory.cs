/*
 * Maps each MediatorType to a constructor so that panels can be created from their setting. Base,
 * Free, Cover, Child and Temporary are registered at class init, other types need Add, and
 * CreateMediator returns null for a type with no entry.
 */
using System;
using System.Collections.Generic;
using game.mediator.enums;
using game.mediator.setting;

namespace game.mediator
{
    public static class MediatorFactory
    {
        static readonly Dictionary<MediatorType, Func<MediatorCore>> baseFactory =
            new Dictionary<MediatorType, Func<MediatorCore>>(new MediatorTypeComparer());

        static MediatorFactory()
        {
            Add<BaseMediator>(MediatorType.Base);
            Add<FreeMediator>(MediatorType.Free);
            Add<CoverMediator>(MediatorType.Cover);
            Add<ChildMediator>(MediatorType.Child);
            Add<TempMediator>(MediatorType.Temporary);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the type is already registered.
        /// </summary>
        public static void Add<T>(MediatorType type) where T : MediatorCore, new()
        {
            baseFactory.Add(type, () => new T());
        }

        public static MediatorCore CreateInstance(PanelSetting_Panel setting)
        {
            return CreateMediator(setting.mediatorType);
        }

        public static MediatorCore CreateMediator(MediatorType t)
        {
            if (!baseFactory.TryGetValue(t, out var f))
            {
                return null;
            }

            return f();
        }
    }

    /// <summary>
    /// Class marker with an optional name; the parameterless form sets it to an empty string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomMediatorAttribute : Attribute
    {
        public string customName { get; }

        public CustomMediatorAttribute() : this(string.Empty)
        {
        }

        public CustomMediatorAttribute(string n)
        {
            customName = n;
        }
    }
}
