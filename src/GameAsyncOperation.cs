/// <summary>
/// Holds the state of a background load that a caller polls. ResCacheMgr's level-caching coroutine
/// raises progress toward 1 and then sets isDone. A new instance starts with progress 0, not done,
/// and allowSceneActivation true.
/// </summary>
public class GameAsyncOperation {

    public string name;

    bool allowSceneActivation_;
    public bool allowSceneActivation
    {
        get
        {
            return allowSceneActivation_;
        }
        set
        {
            allowSceneActivation_ = value;
        }
    }

    bool isDone_;
    public bool isDone {
        get
        {
            return isDone_;
        }
        set
        {
            isDone_ = value;
        }
    }

    float progress_;
    public float progress
    {
        get
        {
            return progress_;
        }
        set
        {
            progress_ = value;
        }
    }
    public GameAsyncOperation()
    {
        allowSceneActivation = true;
        isDone = false;
        progress = 0;
    }

}
