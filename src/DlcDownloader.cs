using System.Collections.Generic;
using common;

/// <summary>
/// Fetches one pack file; DlcMgr starts it, retries it after a failure and delivers it.
/// </summary>
public class DlcDownloader
{
    public enum Error
    {
        Succeeded,
        InProcess,
        Timeout,            // the request failed
        BrokenLocalFiles,   // a stored file had another size than the index gives
    }

    /// <summary>
    /// Follows one or more packs. success is InProcess while they download, the last failure
    /// (Timeout, BrokenLocalFiles) while a retry runs, and Succeeded once every pack has landed
    /// (isDone).
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        public Error success { get; private set; }

        int remaining;

        internal AsyncOperation(int packs, Error state)
        {
            remaining = packs;
            success = state;
            if (remaining == 0)
            {
                isDone = true;
                success = Error.Succeeded;
            }
        }

        internal void Failed(Error error)
        {
            success = error;
        }

        internal void PackLanded()
        {
            if (--remaining == 0)
            {
                isDone = true;
                success = Error.Succeeded;
            }
        }
    }

    public readonly DlcIndex.Pack pack;
    public readonly AsyncOperation op;  // this pack's own operation
    internal readonly List<AsyncOperation> ops = new List<AsyncOperation>();

    internal bool isFinished;
    internal byte[] body;  // null when the request failed

    public DlcDownloader(DlcIndex.Pack pack, Error state)
    {
        this.pack = pack;
        op = new AsyncOperation(1, state);
        ops.Add(op);
    }

    internal void Start(string rootUrl)
    {
        isFinished = false;
        body = null;
        WebRequest2.Download(rootUrl + pack.name, bytes =>
        {
            body = bytes;
            isFinished = true;
        });
    }
}
