/*
 * Replaces the current scene with a placeholder scene and calls back once that scene reports
 * Empty. Execute asks SceneManager to change to a built-in ISceneData naming a fixed scene file
 * and the scene_empty machine, then listens on the new entity. The callback runs at most once, on
 * the first Empty event.
 */
using System;
using XLua;

namespace game.scene
{
    public class SceneJob_DisposeCurrent
    {
        private const string SCENE = "Assets/Res/Arts/Scene/Sys/scene_none_sp/scene_none_output.unity";
        private const string MACHINE = "scene_empty";
        
        public SceneJob_DisposeCurrent() : this((Action) null) {
        }
        /// <summary>
        /// A null Lua function gives a null callback, so the job then only switches scenes.
        /// </summary>
        public SceneJob_DisposeCurrent(LuaFunction call) : this(call?.Cast<Action>()) {
        }
        public SceneJob_DisposeCurrent(Action call) {
            _callback = call;
        }
        
        public void Execute()
        {
            _scene = SceneManager.ChangeScene(new scene_none());
            _scene.AddListener(on_scene_done);
        }

        private void on_scene_done(SceneEventType t)
        {
            // Other event types are ignored, and the listener stays attached to the placeholder
            // entity.
            if (t != SceneEventType.Empty) {
                return;
            }
            _callback?.Invoke();
            // Clearing the field makes any later Empty event do nothing.
            _callback = null;
        }

        private Action _callback;
        private SceneEntity _scene;
        private class scene_none : ISceneData
        {
            public long id { get; set; }
            public int placeId { get { return -1; } }
            public int sceneType { get { return 65536; } }
            public string file { get { return SCENE; } }
            public string extraFile { get { return string.Empty; } }
            public string machine { get { return MACHINE; } }
        }
    }

    public static class SceneMachineType
    {
        public static readonly int TRIGGER_DISPOSE = "dispose".GetHashCode();
    }
}
