/*
 * A serializable record that pairs an entity type and a relation with a colour.
 */
using System;
using game.ai.entity;
using UnityEngine;

namespace game.manager
{
	[Serializable]
	public struct Outline
	{
		public EntityType type;
		public Relation relation;
		public Color color;
	}
}
