/*
 * Enables the blast button on the player's chosen side only while remote bomb control is owned and
 * bombCount is above 0; pressing it sets BuildBackground.blastBomb, which this class never clears.
 */
using UnityEngine;
using UnityEngine.UI;

public class blastButtonController : MonoBehaviour {
	
	public Button btnBlastLeft;
	public Button btnBlastRight;
	Button btnBlast;
	// Use this for initialization
	void Start () {
		if(PlayerPrefs.GetInt("controls") > 0 ) {
			btnBlast = btnBlastRight;
		} else {
			btnBlast = btnBlastLeft;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(BuildBackground.bombTimerControl == 1 && BuildBackground.bombCount > 0) {
			btnBlast.interactable = true;
		} else {
			btnBlast.interactable = false;
		}
	}
	
	public void btnBlastPressed() {
		BuildBackground.blastBomb = true;
	}
}
