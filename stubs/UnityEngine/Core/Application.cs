// Stand-in for the Unity engine: Application (paths set by EngineLoop.Configure, quit, log callbacks)
namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static string dataPath { get; internal set; } = "Data";

        public static string streamingAssetsPath { get; internal set; } = "StreamingAssets";

        public static string persistentDataPath { get; internal set; } = "Persistent";

        public static string temporaryCachePath { get; internal set; } = "Temp";

        public static bool isPlaying
        {
            // Always true here; Unity gives false in the editor outside play mode.
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = 60;

        public static void OpenURL(string url)
        {
            // Only logs, where Unity opens the URL.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineLoop.Quit();
        }

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
