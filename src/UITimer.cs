/*
 * Drives a radial countdown ring whose spark effect turns to follow the ring's edge. The fill is
 * curTime divided by maxTime, so SetMaxTime has to be called before the timer starts. StartTimer
 * and PauseTimer(true) both restart the one UpdateTimer coroutine, and pausing stops it and sets
 * the spark emission to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class UITimer : MonoBehaviour
{
    public static UITimer ins;

    public Image TimerInnerRing;
    public GameObject SparksHolder;
    public ParticleSystem TimerSparks;

    float maxTime;
    float curTime;
    bool isRunning;
    string timestamp;

    void Awake()
    {
        ins = this;
    }

    public void SetMaxTime(int time)
    {
        maxTime = time;
    }
    public void StartTimer(int remainingTime, string timestamp)
    {
        curTime = remainingTime;
        this.timestamp = timestamp;

        var sparkEmission = TimerSparks.emission;
        sparkEmission.rateOverTime = 20;

        StopAllCoroutines();
        StartCoroutine(UpdateTimer());
    }
    public void PauseTimer(bool enabled)
    {
        if (!enabled)
        {
            StopAllCoroutines();
            isRunning = false;
            var sparkEmission = TimerSparks.emission;
            sparkEmission.rateOverTime = 0;
        }
        else
        {
            StopAllCoroutines();
            // Resuming continues from the current curTime, not from the start value.
            StartCoroutine(UpdateTimer());
        }
    }

    IEnumerator UpdateTimer()
    {
        isRunning = true;

        TimerInnerRing.fillAmount = curTime / maxTime;
        DateTime startTime = DateTime.Parse(timestamp);

        while (curTime > 0f)
        {
            // Counts down in real frame time until the value reaches zero or below.
            curTime -= Time.deltaTime;
            TimerInnerRing.fillAmount = curTime / maxTime;
            SparksHolder.transform.localEulerAngles = new Vector3(0, 0, 0);
            // The rotation is reset and then set to 360 times the fill, so with half the time left
            // the sparks sit at 180 degrees.
            SparksHolder.transform.Rotate(0, 0, 360 * TimerInnerRing.fillAmount);

            yield return null;
        }

        isRunning = false;
    }
}
