/*
 * Shows one HUD message at a time, through a static instance that Awake sets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a HUD message for a few seconds.
/// </summary>
public class NotificationsManager : MonoBehaviour
{
    public enum NotificationType
    {
        BaseIsUnderAttack
    }

    public Text notificationText;
    public float showTime = 3f;

    private static NotificationsManager instance;

    private void Awake()
    {
        instance = this;
        notificationText.enabled = false;
    }

    public static void ShowNotification(NotificationType type, string text = "")
    {
        // Does nothing until some manager's Awake has run.
        if (instance == null) return;
        // A new message cancels the running one, so the old hide step cannot cut the new message
        // short.
        instance.StopAllCoroutines();
        // An empty text falls back to the base-attack message.
        instance.StartCoroutine(instance.ShowCor(text.Length > 0 ? text : "Your base is under attack!"));
    }

    IEnumerator ShowCor(string text)
    {
        notificationText.text = text;
        notificationText.enabled = true;
        yield return new WaitForSeconds(showTime);
        notificationText.enabled = false;
    }
}
