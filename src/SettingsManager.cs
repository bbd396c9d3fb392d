/*
 * Awake loads the sound and static-joystick flags from PlayerPrefs into static fields.
 * SetStaticJoystick saves its flag at once and then notifies subscribers.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    public static bool enableSounds = true;
    public static bool enableStaticJoystick;

    public static event Action<bool> OnStaticJoystickSettingsChange;

    private void Awake()
    {
        // Missing keys give sounds on and the static joystick off.
        enableSounds = PlayerPrefs.GetInt("EnableSounds", 1) == 1;
        enableStaticJoystick = PlayerPrefs.GetInt("StaticJoystick", 0) == 1;
    }

    public static void SetStaticJoystick(bool enable)
    {
        enableStaticJoystick = enable;
        PlayerPrefs.SetInt("StaticJoystick", enable ? 1 : 0);
        PlayerPrefs.Save();

        // The event is raised after saving, and only when it has subscribers.
        if (OnStaticJoystickSettingsChange != null)
        {
            OnStaticJoystickSettingsChange(enable);
        }
    }
}
