/*
 * Picks a guide range by GuideType flags to decide whether a guide is shown, and checks arrival by
 * plain distance.
 */
using game.mono.range;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ui
{
	public abstract class MapGuideRange_Dll : MonoBehaviour
	{
		[SerializeField]
		private Range_Guide[] _ranges = new Range_Guide[0];

		public float arriveRange = 10;

		/// <summary>
		/// The first entry sharing any flag wins; with no match ShowGuide returns true. Arrived
		/// ignores type and compares squared distance with arriveRange.
		/// </summary>
		public bool TryGetRange(GuideType type,out Range_Guide range)
		{
			for(int i = 0;i < _ranges.Length;i++)
			{
				if ((_ranges[i].type & type) != 0)
				{
					range = _ranges[i];
					return true;
				}
			}
			range = null;
			return false;
		}

		public bool ShowGuide(Vector3 position,Vector3 center,GuideType type)
		{
			if (!TryGetRange(type, out Range_Guide range))
				return true;
			return range.InRange(position, center);
		}

		public bool Arrived(Vector3 position,Vector3 center,GuideType type)
		{
			return (position - center).sqrMagnitude < arriveRange.Sqr();
		}
	}
}
