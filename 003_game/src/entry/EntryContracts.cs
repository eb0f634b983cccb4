/*
 * Start-up contracts: tasks that carry an indent, a coroutine entry start, a reloader, and a task
 * source looked up by indent. There is also a disposable login bar that shows phase, version,
 * errors and progress, and whose setters return the bar so calls can chain.
 */
using System;
using System.Collections;
using pure.assetdb;

namespace game.entry
{
    public interface ITreeTask
    {
        int indent { get; }
    }

    public interface IEntryStart
    {
        IEnumerator Start();
    }

    public interface IEntryReloader
    {
        void Execute();
    }

    public interface IEntryLoginTaskSource
    {
        GameTask GetTask(int indent);
    }

    public interface ILoginBar : IDisposable
    {
        ILoginBar SetKeep(bool val);
        ILoginBar SetVersion(VersionData v);
        ILoginBar SetPhase(int v);
        void ShowError(string err);
        void ShowErrorCode(int code);
        void SetProgress(float loaded, float total);
    }
}
