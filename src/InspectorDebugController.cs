using System;
using UnityEngine;
using UnityEngine.UI;

public class InspectorDebugController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Starts the panel scrolled to the top; in a ScrollRect, y = 1 is the top edge and 0 the
        // bottom.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
    }

    // Update is called once per frame
    void Update()
    {
        // Clamps vertical scroll to 0..1 every frame so elastic overscroll never shows; horizontal
        // is forced to 0.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, Math.Max(Math.Min(gameObject.GetComponentInParent<ScrollRect>().normalizedPosition.y, 1), 0));
    }
}
