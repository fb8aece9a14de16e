/*
 * Shows frame time and frame rate in a UI Text. It smooths the frame time every frame and
 * refreshes the label every UpdateFrequency seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    [SerializeField]
    private float UpdateFrequency = 1;

    [SerializeField]
    private Gradient _colors;

    private float timer = 0;
    private float deltaTime = 0;
    private void countfps()
    {
        float ms = deltaTime * 1000;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
        _text.text = text;
        // 60 fps maps to the gradient's end and 30 fps to its middle.
        _text.color = _colors.Evaluate(fps / 60);
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Moves 10% toward the latest frame time; for example, 0.020 with a new frame of 0.010
        // becomes 0.019.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        if (timer >= UpdateFrequency)
        {
            timer = 0;
            countfps();
        }
    }
}
