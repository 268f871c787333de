/*
 * Plays its sound event at this transform through AudioField, in Awake unless playOnAwake is
 * cleared.
 */
using UnityEngine;

public class AudioFieldSource : MonoBehaviour
{
    public string id;
    public bool playOnAwake = true;
    // Use this for initialization
    void Awake()
    {
        if (playOnAwake)
        {
            Play();
        }
    }

    public void Play()
    {
        AudioField.PlayAtPivot(id, transform);
    }
}
