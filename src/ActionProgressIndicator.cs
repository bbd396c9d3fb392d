/*
 * Single on-screen progress bar driven through static calls. Awake stores the instance and hides
 * the bar, StartProgressIndicator shows it and fills it over the given time, and
 * StopProgressIndicator hides it again. The static calls need Awake to have run first, and the bar
 * stays shown after filling until Stop is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActionProgressIndicator : MonoBehaviour {
    
    public Image indicatorBar;
    public Image indicatorBackground;

    private static ActionProgressIndicator _instance;

    Coroutine indicationCor;

    void Awake()
    {
        _instance = this;
        indicatorBar.enabled = false;
        indicatorBackground.enabled = false;
    }

    void StartProgressIndicatorInstance(float _actionTime)
    {
        indicatorBar.enabled = true;
        indicatorBackground.enabled = true;

        indicationCor = StartCoroutine(IndicationCor(_actionTime));
    }

    IEnumerator IndicationCor(float _actionTime)
    {
        float lifetime = 0f;

        // A time of zero or less skips the loop, so there is no division by zero; the last fill
        // set is just below 1.
        while(lifetime < _actionTime)
        {
            indicatorBar.fillAmount = lifetime / _actionTime;
            lifetime += Time.deltaTime;

            yield return null;
        }
    }

    public void StopProgressIndicatorInstance()
    {
        if(indicationCor != null)
            StopAllCoroutines();

        indicatorBar.enabled = false;
        indicatorBackground.enabled = false;
    }

    public static void StartProgressIndicator(float _actionTime)
    {
        _instance.StartProgressIndicatorInstance(_actionTime);
    }

    public static void StopProgressIndicator()
    {
        _instance.StopProgressIndicatorInstance();
    }
}
