/*
 * When autoActive is set, each listed CollideWall that has a transform is registered with the
 * entity manager on enable. Before registering, it is marked as GameObject-hosted and given this
 * component's sceneLayer. The same walls are removed on disable. Entries without a transform are
 * skipped both times, and nothing happens when autoActive is off.
 */
using game.physic;
using UnityEngine;

namespace game.mono.data
{
  public abstract class AirCylinder_Dll : MonoBehaviour
  {
    public CollideWall[] units = new CollideWall[0];

    public int runtimeId { get; set; }

    public bool autoActive;
    public short sceneLayer;

    protected void OnEnable()
    {
      if (autoActive)
      {
        for (int i = 0; i < units.Length; i++)
        {

          if (units[i].transform)
          {
            units[i].type = CollideWall.HostType.GameObject;
            units[i].sceneLayer = sceneLayer;
            manager.EntityManager.AddWall(units[i]);
          }
        }

      }

    }

    protected void OnDisable()
    {
      if (autoActive)
      {
        for (int i = 0; i < units.Length; i++)
        {
          if (units[i].transform)
          {
            manager.EntityManager.RemoveWall(units[i]);
          }
        }
      }
    }
  }
}
