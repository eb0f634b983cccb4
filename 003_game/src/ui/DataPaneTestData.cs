/*
 * Serializable sample data whose text form is its name, which defaults to "test".
 */
using System;
using UnityEngine;

namespace game.ui {
    [Serializable]
    public class DataPaneTestData {
        [SerializeField]
        public string name = "test";

        public override string ToString() { return name; }
    }
}
