/*
 * Declares an abstract MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace pure.scene.asset
{
	public abstract class TerrainNormalFitter_Dll : MonoBehaviour
	{
	}
}
