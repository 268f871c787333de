/*
 * Hooks the attached Button so each click plays the sound event named by id through AudioField.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonSound : MonoBehaviour {
    public string id;

	// Use this for initialization
	void Awake () {
        Button b = GetComponent<Button>();
        b.onClick.AddListener(()=>
        {
            AudioField.Play(id);
        });
	}
}
