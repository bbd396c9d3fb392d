/*
 * Flashes a full-screen image in a chosen colour, through a static instance that Awake sets,
 * fading its alpha from 0.5 to zero over flashTime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen flash of colour that fades out: blue for a bonus, red for damage, green for a heal.
/// </summary>
public class ScreenFlash : MonoBehaviour
{
    public enum ScreenFlashType
    {
        BonusBlue,
        DamageForward,
        Heal
    }

    public Image flashImage;
    public float flashTime = 0.3f;

    private static ScreenFlash instance;

    private void Awake()
    {
        instance = this;
        flashImage.enabled = false;
    }

    public static void VisualiseFlash(ScreenFlashType type)
    {
        if (instance == null) return;
        // A new flash restarts the fade instead of running beside the old one.
        instance.StopAllCoroutines();
        // DamageForward, like any type other than BonusBlue and Heal, falls through to red.
        instance.StartCoroutine(instance.FlashCor(type == ScreenFlashType.BonusBlue ? Color.blue : type == ScreenFlashType.Heal ? Color.green : Color.red));
    }

    IEnumerator FlashCor(Color color)
    {
        flashImage.enabled = true;
        float time = 0f;
        while (time < flashTime)
        {
            // For example, flashTime 0.3 at time 0.15 gives an alpha of 0.25.
            color.a = 0.5f * (1f - time / flashTime);
            flashImage.color = color;
            time += Time.deltaTime;
            yield return null;
        }
        flashImage.enabled = false;
    }
}
