/*
 * Applies graphics quality choices to scene objects: shadow receiving on the listed renderers,
 * weather effects, and which of two water objects is shown. Unassigned references and null array
 * entries are skipped.
 */
using UnityEngine;

public class GraphicsSettingsHelper : MonoBehaviour
{
    public Renderer[] shadowsRecievers;

    public WeatherManager weatherManager;
    public GameObject separateWeatherEffect;

    public GameObject lowSettingsWater;
    public GameObject highSettingsWater;

    public void EnableShadows(bool enable)
    {
        if (shadowsRecievers.Length > 0)
        {
            for (int i = 0; i < shadowsRecievers.Length; i++)
            {
                if(shadowsRecievers[i] != null)
                    shadowsRecievers[i].receiveShadows = enable;
            }
        }
    }

    public void EnableWeather(bool enable)
    {
        if (weatherManager != null)
        {
            weatherManager.EnableWeatherManager(enable);
        }

        if (separateWeatherEffect != null)
        {
            // Checking activeSelf first avoids calling SetActive when the state already matches.
            if (separateWeatherEffect.activeSelf != enable)
                separateWeatherEffect.SetActive(enable);
        }
    }

    /// <summary>
    /// Keeps the two water objects mutually exclusive: true shows the high one and hides the low
    /// one, false does the reverse.
    /// </summary>
    public void EnableHighSettingsWater(bool enable)
    {
        if(lowSettingsWater != null)
        {
            if (lowSettingsWater.activeSelf != !enable)
                lowSettingsWater.SetActive(!enable);
        }

        if (highSettingsWater != null)
        {
            if (highSettingsWater.activeSelf != enable)
                highSettingsWater.SetActive(enable);
        }

    }
}
