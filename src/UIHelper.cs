/*
 * Reads and sets a RectTransform's size by moving offsetMin and offsetMax, sharing the change
 * according to the pivot so the pivot point stays fixed.
 */
using UnityEngine;

public class UIHelper
{
	 public static float GetWidth( RectTransform trans)
    {
        return trans.rect.width;
    }

    public static float GetHeight( RectTransform trans)
    {
        return trans.rect.height;
    }

    public static void SetWidth(RectTransform trans, float newSize)
    {
        SetSize(trans, new Vector2(newSize, trans.rect.size.y));
    }

    public static void SetHeight( RectTransform trans, float newSize)
    {
        SetSize(trans, new Vector2(trans.rect.size.x, newSize));
    }

    public static void SetSize( RectTransform trans, Vector2 newSize)
    {
        Vector2 oldSize = trans.rect.size;
        Vector2 deltaSize = newSize - oldSize;
        // For width 100 to 160 with pivot.x 0.5, the change is 60, so offsetMin.x moves by -30 and
        // offsetMax.x by +30. With pivot.x 0, all 60 goes to the right edge.
        trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
    }
}
