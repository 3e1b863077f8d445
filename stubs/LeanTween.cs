// Replaces the LeanTween library: fades a CanvasGroup's alpha over scaled time, starting from the alpha
// it finds when its delay ends; a hidden object's Update runs the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    static Runner runner;

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        if (!runner)
            runner = new GameObject("~LeanTween").AddComponent<Runner>();
        var tween = new LTDescr { group = canvasGroup, to = to, time = time };
        runner.tweens.Add(tween);
        return tween;
    }

    public static void cancel(GameObject gameObject)
    {
        if (runner)
            runner.tweens.RemoveAll(t => t.group.gameObject == gameObject);
    }

    class Runner : MonoBehaviour
    {
        public List<LTDescr> tweens = new List<LTDescr>();

        void Update()
        {
            foreach (var tween in tweens.ToArray())
                if (tween.Step(Time.deltaTime))
                    tweens.Remove(tween);
        }
    }
}

public class LTDescr
{
    internal CanvasGroup group;
    internal float to, time;
    float delay, elapsed, from;
    bool started;
    Action onComplete;

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    // True when done.
    internal bool Step(float deltaTime)
    {
        elapsed += deltaTime;
        if (elapsed < delay)
            return false;
        if (!started)
            from = group.alpha;
        started = true;
        group.alpha = Mathf.Lerp(from, to, (elapsed - delay) / time);
        if (elapsed - delay < time)
            return false;
        onComplete?.Invoke();
        return true;
    }
}
