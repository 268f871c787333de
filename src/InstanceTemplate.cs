/// <summary>
/// Lazy singleton holder: T.instance is made on first use; DestroyInstance drops it so the next use
/// makes a new one.
/// </summary>
public class InstanceTemplate<T> where T : class, new()
{
    static T instance_;

    public static T instance
    {
        get
        {
            if (instance_ == null)
            {
                instance_ = new T();
            }
            return instance_;
        }
    }

    public static void DestroyInstance()
    {
        var old = instance_ as InstanceTemplate<T>;
        instance_ = null;
        if (old != null)
        {
            old.OnDestroy();
        }
    }

    protected virtual void OnDestroy()
    {
    }
}
