/*
 * Keeps render textures in the order they are registered and hands them out by index.
 */
using UnityEngine;
using System.Collections.Generic;

public class RTManager : InstanceTemplate<RTManager>
{
    List<RenderTexture> rtImages = new List<RenderTexture>();

    public void AddRenderTexture(RenderTexture rt)
    {
        rtImages.Add(rt);
    }

    public Texture GetRTByIndex(int index)
    {
        // An out-of-range index returns null.
        if (index >= 0 && index < rtImages.Count)
        {
            return rtImages[index];
        }

        return null;
    }
}
