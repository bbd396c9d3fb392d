using UnityEngine;

/// <summary>
/// Finds the scene's managers and HUD parts. The HUD parts are found by name, inactive ones too.
/// </summary>
public static class ObjectFinder
{
    public static MusicManager MusicManager
    {
        get { return Object.FindObjectOfType<MusicManager>(); }
    }

    public static GameManager GetGameManager()
    {
        return Object.FindObjectOfType<GameManager>();
    }

    public static UIManager GetUIManager()
    {
        return Object.FindObjectOfType<UIManager>();
    }

    /// <summary>
    /// A scene without a GameManager only shows characters.
    /// </summary>
    public static bool GetDemoMode()
    {
        return GetGameManager() == null;
    }

    public static HealthSlider GetHealthSlider()
    {
        return FindHudPart<HealthSlider>("PlayerHealthSlider");
    }

    public static HealthSlider GetAllyHealthSlidery()
    {
        return FindHudPart<HealthSlider>("AllyBaseHealthSlider");
    }

    public static HealthSlider GetEnemyBaseHealthSlider()
    {
        return FindHudPart<HealthSlider>("EnemyBaseHealthSlider");
    }

    public static VehicleButton GetVehicleButton()
    {
        return FindHudPart<VehicleButton>("VehicleButton");
    }

    static T FindHudPart<T>(string name) where T : Component
    {
        foreach (T part in Resources.FindObjectsOfTypeAll<T>())
        {
            if (part.name == name) return part;
        }
        return null;
    }
}
