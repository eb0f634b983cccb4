/*
 * Shared enums, small value types, interfaces and one delegate for the asset database. The [Flags]
 * enums give each member a distinct bit so members can be OR-combined and tested with masks, while
 * the plain enums are single choices.
 */
using System;
using UnityEngine;

namespace pure.assetdb
{
    public enum AssetLife
    {
        RemoveImmediatorly = 0,
        SceneLife = 10,
        KeepForever = 20,
    }

    public enum AssetLoadMethod
    {
        Load = 0,
        Read = 1,
    }

    [Flags]
    public enum AssetLogPolicy
    {
        OutputLog = 1,
        OutputFile = 2,
        PrintSceneTransfer = 4,
    }

    [Flags]
    public enum AssetReadMethod
    {
        LoadRemote = 1,
        ReadAsync = 2,
    }

    public enum AssetReadMode
    {
        AssetDataBase = 0,
        AssetBundle = 1,
        WebHttp = 2,
    }

    public enum AssetStorge
    {
        Stream = 0,
        Persist = 1,
        Remote = 2,
    }

    public enum AssetType
    {
        Bundle = 0,
        Audio = 1,
        Texture = 2,
        Fbx = 3,
        Material = 4,
        Animation = 5,
        Animator = 6,
        Prefab = 7,
        Scene = 8,
        Shader = 9,
        UnityAsset = 10,
        Machine = 11,
        Tree = 12,
        Diagram = 13,
        Lang = 14,
        Sprite = 15,
        Icon = 16,
        Font = 17,
        Video = 18,
        Lua = 19,
        RawVideo = 20,
        Buffer = 21,
        SpriteAtlas = 22,
        Hotfix = 23,
    }

    [Flags]
    public enum BindMethod
    {
        Tree = 1,
        Machine = 2,
        Property = 4,
        Lua = 8,
        /// <summary>
        /// All is the OR of the four bits: 1|2|4|8 = 15.
        /// </summary>
        All = Tree | Machine | Property | Lua,
    }

    /// <summary>
    /// BlackList keeps this enum out of the xLua-generated bindings, as it does for VersionHigher.
    /// </summary>
    [XLua.BlackList]
    [Flags]
    public enum DirtyAsset
    {
        kLua = 1,
        kShader = 2,
        kLang = 4,
        kHotfix = 8,
    }

    [Flags]
    public enum EntryLogPolicy
    {
        OutputLog = 1,
        OutputFile = 2,
        QueueStep = 4,
        QueueFull = 8,
        SampleMemroy = 16,
        StepByStep = 32,
    }

    public struct FilePage
    {
        public int offset;
        public int size;
        public int fullsize;
    }

    /// <summary>
    /// Covariant in T, so a task producing a derived asset type can be used where a task producing
    /// its base UnityEngine.Object type is expected.
    /// </summary>
    public interface IAssetTask<out T> : pure.utils.task.ICoTask where T : UnityEngine.Object
    {
        T asset { get; }
    }

    public interface IFileAsset
    {
        string id { get; }
        pure.utils.mathTools.HashCode hashCode { get; set; }
        long version { get; set; }
        long fileSize { get; set; }
        AssetStorge storge { get; set; }
        string filePath { get; }
    }

    public interface IMulitDataAsset<out T>
    {
        T GetData(string file);
        bool Contains(string file);
    }

    public interface IObjectCollection<T> where T : UnityEngine.Object
    {
        void Request(ObjectCollectionContext<T> ctx);
    }

    public interface IRefCounter
    {
        void Release();
        void Use();
    }

    public interface IReleasableAsset
    {
        void ReleaseAsset(AssetLife life);
        void UnloadIfNotUsed();
    }

    public enum IconType
    {
        Image = 0,
        Movie = 1,
    }

    [Flags]
    public enum ScriptUsage
    {
        Client = 1,
        Server = 2,
        /// <summary>
        /// Both equals Client | Server (1 | 2); None is 0, so it carries no bits.
        /// </summary>
        Both = 3,
        None = 0,
    }

    /// <summary>
    /// The AOT loaders pass each metadata buffer with its asset id and treat a return of 0 as
    /// success, recording the name in HotfixDll.hotMetaUploaded.
    /// </summary>
    public delegate int UpLoadHotfixMetaCallback(byte[] buffer, string name);

    [Flags]
    [XLua.BlackList]
    public enum VersionHigher
    {
        kStream = 1,
        kRemote = 2,
        kHotfix = 4,
        kApp = 8,
    }
}
