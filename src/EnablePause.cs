/*
 * Turns target on after half a second of real time each time this object is enabled. Real time
 * keeps counting while Time.timeScale is zero, so this still works in a pause menu.
 */
using UnityEngine;
using System.Collections;

public class EnablePause : MonoBehaviour
{
    public GameObject target;

    private void OnEnable()
    {
        StartCoroutine(EnableCour());
    }

    private IEnumerator EnableCour()
    {
        float pauseTime = Time.realtimeSinceStartup + 0.5f;
        while (Time.realtimeSinceStartup < pauseTime)
        {
            yield return null;
        }

        if (!target.activeSelf)
        {
            target.SetActive(true);
        }
    }
}
