using UnityEngine;

public class EndlessLevel : MonoBehaviour {
	[SerializeField]
	LevelIcon _levelIcon;
	[SerializeField]
	TextMesh _text;

	public void SetText(string text) {
		_text.text = text;
	}

	/// <summary>
	/// Despite its name, this sets the icon's level number, not text.
	/// </summary>
	public void SetLevelIconText(int text) {
		_levelIcon.levelNum = text;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
