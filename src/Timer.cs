/*
 * Keeps a play-time counter that resumes from the float saved under "time". It grows only between
 * StartTimer and StopTimer, and only SaveTime writes it back, while GetStartTime keeps reporting
 * the value loaded in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts play time in scaled seconds while started, going on from the saved time.
/// </summary>
public class Timer : MonoBehaviour
{
    public static Timer instance;
    private float startTime;
    private float time;
    private bool running;

    void Awake()
    {
        instance = this;
        startTime = Preferences.GetFloat("time", 0.0f);
        time = startTime;
    }

    void Update()
    {
        if (running)
            time += Time.deltaTime;
    }

    public void StartTimer()
    {
        running = true;
    }

    public void StopTimer()
    {
        running = false;
    }

    public string GetFormatTime()
    {
        return Format(time);
    }

    public string GetStartTime()
    {
        return Format(startTime);
    }

    public void ShowTime(Text label)
    {
        label.text = "TIME: " + GetFormatTime();
    }

    public void SaveTime()
    {
        Preferences.SetFloat("time", time);
    }

    // mm:ss
    private static string Format(float seconds)
    {
        // The cast truncates, so 125.7 s gives 125 and then "02:05"; minutes never roll into
        // hours, so 3600 s prints "60:00".
        int total = (int)seconds;
        return (total / 60).ToString("00") + ":" + (total % 60).ToString("00");
    }
}
