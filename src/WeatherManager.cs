using UnityEngine;

/// <summary>
/// The scene's weather effects, switched on and off with the graphics settings.
/// </summary>
public class WeatherManager : MonoBehaviour
{
    public void EnableWeatherManager(bool enable)
    {
        gameObject.SetActive(enable);
    }
}
