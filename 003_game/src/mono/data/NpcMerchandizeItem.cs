/*
 * A single merchant item entry that names its table (currency or props), an id and a value. ToJson
 * writes these under "table" (as the enum's integer), "data" and "value".
 */
using pure.lua;
using System;
using pure.utils.json;
using UnityEngine;

namespace game.mono.data
{
  [Serializable]
  public class NpcMerchandizeItem
  {
    [LuaNameSpace]
    public enum ItemTable
    {
      Currency,
      Props
    }

    public ItemTable type;
    public int id;
    public float value;

    public JsonObject ToJson()
    {
      var json = new JsonObject();
      json["table"] = (int)type;
      json["data"] = id;
      json["value"] = value;

      return json;
    }
  }
}
