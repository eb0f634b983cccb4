/*
 * Contract returning an array of GameObjects from GetInstantiatePrefabs.
 */
using UnityEngine;

namespace pure.ui {
    public interface IPreInstantiatable {
        GameObject[] GetInstantiatePrefabs();
    }
}
