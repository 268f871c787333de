// Stand-in for Unity's engine (not Unity): the base class of the UnityEvent types.
namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
    }
}
