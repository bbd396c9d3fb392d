/*
 * Shows one menu screen at a time by enabling the UIScreen children of the matching type. The game
 * mode is stored in PlayerSpawner's static field instead of on this object.
 */
using UnityEngine;

/// <summary>
/// Switches the menu screens and keeps the chosen game mode.
/// </summary>
public class UIManager : MonoBehaviour
{
    public AudioSource clickSound;

    private UIScreen[] screens;

    public PlayerSpawner.GameMode GameMode
    {
        get { return PlayerSpawner.MyGameMode; }
        set { PlayerSpawner.MyGameMode = value; }
    }

    private void Awake()
    {
        // Inactive screens are included so that hidden ones can be shown later.
        screens = GetComponentsInChildren<UIScreen>(true);
    }

    public void ChangeMode(UIScreen.UIScreenType screenType)
    {
        for (int i = 0; i < screens.Length; i++)
        {
            // Every screen of the matching type is shown and all others are hidden.
            screens[i].gameObject.SetActive(screens[i].screenType == screenType);
        }
    }

    public void clickPlay()
    {
        if (clickSound != null && SettingsManager.enableSounds)
        {
            clickSound.Play();
        }
    }
}
