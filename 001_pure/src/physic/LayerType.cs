/*
 * Holds Unity layer indices as named constants, with a name table that uses the same numbers as
 * its indices, so LayerNames[Npc] (index 15) is "Npc". Indices 0 to 7 are all named "System" in
 * the table, so Water (4) and UI (5) get that name rather than their own.
 */
namespace pure.physic
{
	/// <summary>
	///     对应C#里的LayerMask
	/// </summary>
	public static class LayerType
	{
		public const int Default = 0;
		public const int Water = 4;
		public const int UI = 5;
		public const int Terrain = 8;
		public const int Skybox = 9;
		public const int Base3D = 10;
		public const int BaseLayer = 11;
		/// <summary>
		/// Written as 12 plus an offset; these resolve to 15 through 20, which match the table
		/// slots named "Npc" through "SceneHud".
		/// </summary>
		public const int Npc = 12 + 3;
		public const int Player = 12 + 4;
		public const int SceneFx = 12 + 5;
		public const int FightFx = 12 + 6;
		public const int Sky = 12 + 7;
		public const int SceneHud = 12 + 8;
		public const int UISceneBackground = 22;
		public const int UISpace = 23;
		public const int UIAboveSpace = 24;
		public const int UnSelectable = 30;
		public const int Collide = 31;

		/// <summary>
		/// Has 32 entries, one per possible layer (0 to 31). Unused slots hold empty strings.
		/// </summary>
		public static readonly string[] LayerNames = {
			"System", //0
			"System", //1
			"System", //2
			"System", //3
			"System", //4
			"System", //5
			"System", //6
			"System", //7
			"Terrain", //8
			"Skybox", //9
			"Base3D", //10,
			"BaseLayer", //11,
			string.Empty, //12,
			string.Empty, //13,
			string.Empty, //14,
			"Npc", //15,
			"Player", //16,
			"SceneFx", //17,
			"FightFx", //18,
			"Sky", //19,
			"SceneHud", //20,
			string.Empty, //21,
			"UISceneBackground", //22,
			"UISpace", //23,
			"UIAboveSpace", //24,
			string.Empty, //25,
			string.Empty, //26,
			string.Empty, //27,
			string.Empty, //28,
			string.Empty, //29,
			"UnSelectable", //30
			"Collide" //31
		};
	}
}
