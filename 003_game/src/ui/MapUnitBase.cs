/*
 * Base for minimap units that report through isVisible whether they should be shown.
 * MapUnitDll_Territory reads this value to toggle each unit.
 */
using pure.database;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using game.ai.entity;
using game.scene;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace game.ui
{
    public abstract class MapUnitBase : UIBehaviour
    {
        public abstract bool isVisible { get; }
    }
}
