/*
 * Names the character bones and provides their hashes, along with default setup settings for the
 * fifteen listed bones.
 */
using pure.utils.mathTools;

namespace game.ai.entity
{
	public static class RoleBone
	{
		/// <summary>
		/// The order here fixes the order of BuiltinBones; Drop and main are not listed.
		/// </summary>
		public static readonly string[] RoleBones =
		{
			LWEAPON_0,RWEAPON_0,RWEAPON_1,RWEAPON_2,
			WING,BODY,HUD,TALK,JUMP,HEAD,HELMET,
			HORSE,FOOT_PRINT,MU_ARMOR,MU_HORSE
		};

		private static RoleBoneSetting[] s_builtins;

		/// <summary>
		/// Built once on first read and cached; every caller gets the same shared array, so changes
		/// made to it persist.
		/// </summary>
		public static RoleBoneSetting[] BuiltinBones
		{
			get
			{
				if (s_builtins == null)
				{
					s_builtins = new RoleBoneSetting[RoleBones.Length];
					for (var cc = 0; cc < s_builtins.Length; cc++)
					{
						var set = new RoleBoneSetting
								  {
									  name = RoleBones[cc],
									  policy = RoleBoneSetting.BonePolicy.AddFbxBone
								  };
						// Only Body and Armor get IsMain on top of AddFbxBone.
						if (IsMainBone(set.name))
							set.policy |= RoleBoneSetting.BonePolicy.IsMain;

						s_builtins[cc] = set;
					}

					return s_builtins;
				}

				return s_builtins;
			}
		}
		/// <summary>
		/// These hashes use constants, which are fixed at compile time, so the declaration order
		/// does not matter.
		/// </summary>
		public static readonly int Wing = Hash(WING);

		public static readonly int Main = Hash(MAIN);

		private const string MAIN = "main";

		public static readonly int Body = Hash(BODY);

		public static readonly int Hud = Hash(HUD);

		public const string HUD = "Hud";

		public const string DROP = "Drop";

		private const string
			WEAPON_L  = "LWeapon0",
			WEAPON_R0 = "RWeapon0",
			WEAPON_R1 = "RWeapon1",
			WEAPON_R2 = "RWeapon2",
			HELMET         = "Helmet",
			WING           = "Wing",
			TALK           = "Talk",
			JUMP           = "Jump";

		public  const string LWEAPON_0   = WEAPON_L;
		public  const string RWEAPON_0   = WEAPON_R0;
		public  const string RWEAPON_1   = WEAPON_R1;
		public  const string RWEAPON_2   = WEAPON_R2;
		public  const string BODY        = "Body";
		private const string HEAD        = "Head";
		private const string HORSE       = "Mount";
		private const string FOOT_PRINT  = "footprint";
		private const string MU_ARMOR    = "Armor";
		private const string MU_HORSE    = "sit_pos_0";

		public  static int  Hash(string bone)                     { return GUID.GetHashCode(bone); }

		/// <summary>
		/// Matches exact names only, so "body" is not a main bone.
		/// </summary>
		public static bool IsMainBone(string bone) => bone == BODY || bone == MU_ARMOR;
	}
}
