using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private Text text;
    private float accum = 0f; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval

    void Start()
    {
        text = GetComponent<Text>();
        timeleft = updateInterval;
    }

    void Update()
    {
        // A paused game (timeScale 0) has no frame time to divide by, so its frames are not counted.
        if (Time.deltaTime == 0f)
        {
            return;
        }
        timeleft -= Time.deltaTime;
        // Divides by real frame time and scales by timeScale, so a slowed game shows a lower rate.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            text.text = string.Format("{0:F2} FPS", fps);

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
