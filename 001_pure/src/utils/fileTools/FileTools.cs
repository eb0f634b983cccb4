using System.IO;
using UnityEngine;

namespace pure.utils.fileTools
{
    /// <summary>
    /// Storage roots and plain file helpers. Downloaded files live under persistentCachePath,
    /// runtime output (logs) under persistentRuntimePath; the www* forms are file:// URLs.
    /// </summary>
    public static class FileTools
    {
        public static string streamAssetAssetsPath { get { return Application.streamingAssetsPath; } }

        public static string persistentRuntimePath { get { return Application.persistentDataPath; } }

        public static string persistentCachePath { get { return Application.persistentDataPath + "/cache"; } }

        public static string wwwStreamingAssetsPath { get { return "file://" + Path.GetFullPath(streamAssetAssetsPath); } }

        public static string wwwPersistentCachePath { get { return "file://" + Path.GetFullPath(persistentCachePath); } }

        /// <summary>
        /// The name without folders or extension: "ui/icons/a.png" gives "a".
        /// </summary>
        public static string GetFileName(this string file)
        {
            return Path.GetFileNameWithoutExtension(file);
        }

        public static bool ReadFile(string file, out byte[] buffer)
        {
            buffer = File.Exists(file) ? File.ReadAllBytes(file) : null;
            return buffer != null;
        }

        public static void WriteFile(string file, byte[] buffer)
        {
            create_parent(file);
            File.WriteAllBytes(file, buffer);
        }

        public static void WriteFile(string file, string content)
        {
            create_parent(file);
            File.WriteAllText(file, content);
        }

        private static void create_parent(string file)
        {
            var parent = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
        }

        /// <summary>
        /// A readable size: 512 gives "512B", 1536 gives "1.50KB".
        /// </summary>
        public static string FileSize(long size)
        {
            if (size < 1024) return size + "B";
            if (size < 1024 * 1024) return (size / 1024f).ToString("0.00") + "KB";
            if (size < 1024L * 1024 * 1024) return (size / (1024f * 1024)).ToString("0.00") + "MB";
            return (size / (1024f * 1024 * 1024)).ToString("0.00") + "GB";
        }
    }
}
