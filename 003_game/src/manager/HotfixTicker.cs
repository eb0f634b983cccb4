/*
 * Installs the frame callbacks on GameTicker once. The logic tick advances tutorials, time scaling
 * and Lua (skipped while paused), then the main-thread heap and EntityManager.Update. The post
 * tick updates animators, logs, camera follow and the HUD.
 */
namespace game.manager {
	using pure;
	using game.ui;
	using pure.lua;
	using pure.ticker;

	public static class HotfixTicker {
		static bool s_started;

		public static void Start() {
			if (s_started) return;

			s_started = true;

			GameTicker.postCallback  = post_tick;
			GameTicker.logicCallback = logic_tick;
			GameTicker.lateCallback  = later_tick;
		}

		static void logic_tick() {
			var time = GameTicker.GetTime();

			game.tutor.TutorCenter.Tick(time.time);
			TimeScalar.Update(time.time);
			if (!GameTicker.paused) LuaManager.Tick(time.time);

			EntityManager.mainThread.Execute(time.time);
			EntityManager.Update(time.time);
		}

		static void post_tick() {
			var time = GameTicker.GetTime();

			game.asset.AnimatorManager.Update();
			LogManager.Tick(time.time);
			SceneCenter.Update();
			HudManager.Update(time.time);
		}

		static void later_tick() {
		}
	}
}
