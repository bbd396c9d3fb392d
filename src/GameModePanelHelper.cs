/*
 * Enables the label for a mode string: both assault names share one label, and unknown strings
 * show PVE. No label is disabled here.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModePanelHelper : MonoBehaviour {

	public Text pvpText;
	public Text pveText;
	public Text assaultText;

	public void ChangeMode(string mode){

		switch(mode){
			case "Assault":
				assaultText.enabled = true;
				break;
			case "singleAssault":
				assaultText.enabled = true;
				break;
			case "PVP":
				pvpText.enabled = true;
				break;
			case "PVE":
				pveText.enabled = true;
				break;
			default:
				pveText.enabled = true;
				break;
		}
	}
}
