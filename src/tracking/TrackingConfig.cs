/*
 * Config asset type for tracking with no members beyond its ScriptableConfig base.
 */
using UnityEngine;

namespace tracking
{
    public class TrackingConfig : common.ScriptableConfig<TrackingConfig>
    {
    }
}
