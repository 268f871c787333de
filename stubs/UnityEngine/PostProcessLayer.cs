// Stand-in for Unity's engine (not Unity): the post-processing package's PostProcessLayer, which
// applies no effects here.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
    }
}
