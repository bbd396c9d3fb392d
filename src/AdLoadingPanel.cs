/*
 * Shows a loading panel while no video ad is ready and hides it once one is. On enable it asks
 * AdManager once and then follows its static events. A finished or skipped ad triggers a fresh
 * check, and a load event passes the ready state in directly.
 */
using UnityEngine;

public class AdLoadingPanel : MonoBehaviour {

	public GameObject loadingPanel;

	private AdManager adManager;
	private bool videoIsLoaded;

	private void Awake(){
		adManager = FindObjectOfType<AdManager>();
	}

	private void EnableLoadingPanel(bool enable){
		loadingPanel.SetActive(enable);
	}

	private void CheckIfLoaded(){
		videoIsLoaded = adManager.VideoIsLoaded();
		EnableLoadingPanel(!videoIsLoaded);
	}

	private void VideoAdLoaded(bool loaded){
		videoIsLoaded = loaded;
		EnableLoadingPanel(!videoIsLoaded);
	}

	private void OnEnable(){
		CheckIfLoaded();
		AdManager.onVideoAdShowFinished += CheckIfLoaded;
		AdManager.onVideoAdShowSkipped += CheckIfLoaded;
		AdManager.onVideoAdLoaded += VideoAdLoaded;
	}	
		
	private void OnDisable(){
		AdManager.onVideoAdShowFinished -= CheckIfLoaded;
		AdManager.onVideoAdShowSkipped -= CheckIfLoaded;
		AdManager.onVideoAdLoaded -= VideoAdLoaded;
	}
}
