/*
 * Holds scene-wide references that other code assigns, such as the camera, camera control, follow
 * target and scene root, and advances camera following each frame. ClientMust decides whether the
 * followed entity must be driven by the client.
 */
namespace game.manager {
	using System.Collections.Generic;
	using pure;
	using pure.lua;
	using pure.utils.input;
	using game.ai.entity;
	using game.ai.machine;
	using game.ai.runner;
	using game.cam;
	using game.mono.data;
	using game.mono.mono;
	using game.physic;
	using game.scene;
	using UnityEngine;
    using game.mono.shadow;
    using game.mono.screen;

	public static class SceneCenter {
		public static ShadowProjector_Dll shadowProjector;

		public static Camera           mainCamera;
		public static ICameraControl   camCtrl;
		public static IAoi             aoi;
		public static IMovable         followTarget;
		public static ISceneRelationModifier relationModifier;
		public static FakeShadowLight_Dll pshadow;
		public static PlaceAutoModeSetting_Dll autoSetting;
		
		public static PlaceRoot_Dll            root;
		/// <summary>
		/// Uses Unity's object truth test, so a destroyed root also yields null.
		/// </summary>
		public static Transform        rootTransform => !root ? null : root.transform;

		public static PostFx_DistortCollect_Dll distionGroup;


		public static readonly HashSet<ISceneDebugGUI> sceneDebugRenders = new HashSet<ISceneDebugGUI>();

		public static Quaternion cameraRotate = Quaternion.identity;


		public static float cameraDistanceRatio = 1.0f;

		public static void Update() {
			if (camCtrl != null) {
				camCtrl.UpdateFollow();
			}
		}
		
		/// <summary>
		/// True only for an active current target in a selected mode whose entityType has the Npc
		/// flag while its npcType lacks the Npc flag.
		/// </summary>
		static bool has_interactive_target(IModelEntity self) {
			var target = self.targets.Get(TargetType.Current);
			if (target == null || !target.active) return false;

			if (target.mode != ActionMode.ExecuteSelected && target.mode != ActionMode.IdleSelected) return false;

			if ((target.entityType & EntityType.Npc) == 0) return false;

			return (target.npcType & NpcType.Npc) == 0;
		}

		/// <summary>
		/// 是否必须是客户端掌控!
		/// </summary>
		public static bool ClientMust(IModelEntity entity) {
			if (entity != followTarget) return false;

			if (!HostTaskManager.IsEmpty()) {
				return true;
			}

			// 特殊模式时 禁止动文提示!
			if (SceneManager.specialMode != SceneSpecialMode.None) {
				return true;
			}

			if (has_interactive_target(entity)) {
				return true;
			}

			return false;
		}
	}
}
