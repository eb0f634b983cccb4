/*
 * Contract exposing a single prefab GameObject through a read-only property.
 */
using UnityEngine;

namespace pure.utils.memory {
    public interface IPrefabSource {
        GameObject prefab { get; }
    }
}
