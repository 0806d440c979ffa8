/*
 * Hands this object's Text, its starting font size, id and sizeMultiple to StringManager once at
 * start.
 */
using UnityEngine;
using UnityEngine.UI;

public class StringChange : MonoBehaviour {

    private Text _text;
    private int _fontSize;

    public string id;
    public float sizeMultiple = 1.2f;

	void Start () {

        _text = GetComponent<Text>();
        _fontSize = _text.fontSize;

        Singleton<StringManager>.Instance.StringChange(_text, _fontSize, id, sizeMultiple);
	}
}
