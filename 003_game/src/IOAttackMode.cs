/*
 * Two input attack modes: StopAsSkillGet at zero and TryAsNoSkill at one.
 */
using game;

namespace game
{
	namespace ai
	{
		namespace machine
		{

			public enum IOAttackMode
			{
				StopAsSkillGet = 0,
                TryAsNoSkill
			}
		}
	}
}
