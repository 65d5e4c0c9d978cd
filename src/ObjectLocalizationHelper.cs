/*
 * Sets the first child Text component to the localized string for a serialized key, using the
 * GameObject's name when the key is blank.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectLocalizationHelper : MonoBehaviour {

	[SerializeField]
	private string _stringKey;

	// Use this for initialization
	void Start () {

		if(string.IsNullOrEmpty(_stringKey)) _stringKey = this.gameObject.name;

		Text t = GetComponentInChildren<Text>();
		if(t) {
			t.text = Singleton<LocalizationManager>.Instance.GetString(_stringKey,string.Empty);

		}
	}
}
