/*
 * Pulses the UI element's scale up and back down over m_blinkTime seconds, either once per Blink
 * call or continuously when looping. Update only changes the scale while the countdown is above
 * zero.
 */
using UnityEngine;
using System;

public class Blinker : MonoBehaviour {

    /// <summary>
    /// Seconds left in the current pulse. Zero or below means idle, and Update leaves the scale
    /// untouched.
    /// </summary>
    private float m_currentBlinkTime;
    public float m_blinkTime;
    public float m_blinkSizePercent;
    public bool m_looping;


    void Start() {
        // Only looping blinkers start pulsing by themselves; the others wait for Blink.
        if (m_looping) {
            m_currentBlinkTime = m_blinkTime;
        }
    }

    void Update() {
        if (m_currentBlinkTime > 0) {
            m_currentBlinkTime -= Time.deltaTime;

            float scale = 1f;
            if (m_currentBlinkTime > 0) {
                // The scale follows half a sine wave as the countdown runs from m_blinkTime to 0,
                // so it starts and ends at 1. For example, with 20 percent, halfway through gives
                // sin(π/2) = 1 and a scale of 1.2.
                scale = 1f + (m_blinkSizePercent / 100f * (float)Math.Sin(m_currentBlinkTime / m_blinkTime * 3.1415f));
                
            } else if (m_looping) {
                m_currentBlinkTime = m_blinkTime;
            }

            GetComponent<RectTransform>().localScale = new Vector3(scale, scale, 1f);
        }
    }

    /// <summary>
    /// Restarts the pulse from full duration, even while one is already running.
    /// </summary>
    public void Blink() {
        m_currentBlinkTime = m_blinkTime;
    }
}
