/*
 * Wires its Button to switch the UI screen to uiType. It first sets the game mode unless that is
 * Empty, and plays the click sound if asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeModeButton : MonoBehaviour {

    public UIScreen.UIScreenType uiType;

	public bool playClickSound = true;

	public PlayerSpawner.GameMode setGameMode = PlayerSpawner.GameMode.Empty;

	private UIManager uiManager;

	private void Awake(){
		uiManager = ObjectFinder.GetUIManager();
		Button button = GetComponent<Button>();
		button.onClick.AddListener(ChangeMode);
	}

	public void ChangeMode(){
		if(setGameMode != PlayerSpawner.GameMode.Empty){
			uiManager.GameMode = setGameMode;
		}
		uiManager.ChangeMode(uiType);
		if(playClickSound){
			uiManager.clickPlay();
		}
	}
}
