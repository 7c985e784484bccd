/*
 * Gives tooltips a frame-counted lifetime and mouse-relative placement. KeepActive sets a counter
 * of 2 and activates the object. Update decrements the counter every frame and deactivates the
 * object at zero, so a tooltip lives only while something keeps calling KeepActive.
 * SetPositionToMouse turns the mouse's screen pixels into UI units measured from the screen
 * center.
 */
using UnityEngine;

public class TooltipBase : MonoBehaviour
{
    private int m_despawnFrameCounter;

    public void KeepActive()
    {
        // A value of 2 gives one frame of slack. The tooltip stays up whether its own Update runs
        // before or after the caller's KeepActive in a frame.
        m_despawnFrameCounter = 2;
        gameObject.SetActive(true);
    }

    public void Update()
    {
        m_despawnFrameCounter--;
        if (m_despawnFrameCounter <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetPositionToMouse()
    {
        var windowScale = UIManager.GetUIScale();

        // Within 200 pixels of the right edge, the tooltip goes left of the cursor; otherwise it
        // goes right. It always sits below the cursor by half its height plus 16. Example: on a
        // 1920-wide screen at scale 1 with the mouse at x 1800, x is 840 minus half the width.
        var localPos =
           (Input.mousePosition.x > Screen.width - 200) ?
            new Vector3((Input.mousePosition.x - Screen.width * 0.5f) / windowScale - GetComponent<RectTransform>().sizeDelta.x * 0.5f,
                (Input.mousePosition.y - Screen.height * 0.5f) / windowScale - (GetComponent<RectTransform>().sizeDelta.y * 0.5f + 16),
                0) :
            new Vector3((Input.mousePosition.x - Screen.width * 0.5f) / windowScale + GetComponent<RectTransform>().sizeDelta.x * 0.5f,
                (Input.mousePosition.y - Screen.height * 0.5f) / windowScale - (GetComponent<RectTransform>().sizeDelta.y * 0.5f + 16),
                0);

        // Only the right and bottom edges are clamped, pulling the tooltip back inside the screen
        // on those sides.
        if (localPos.x > (Screen.width * 0.5f - GetComponent<RectTransform>().sizeDelta.x * 0.5f) / windowScale)
        {
            localPos.x = (Screen.width * 0.5f) / windowScale - GetComponent<RectTransform>().sizeDelta.x * 0.5f;
        }

        if (localPos.y < (-Screen.height * 0.5f) / windowScale + GetComponent<RectTransform>().sizeDelta.y * 0.5f)
        {
            localPos.y = (-Screen.height * 0.5f) / windowScale + GetComponent<RectTransform>().sizeDelta.y * 0.5f;
        }

        GetComponent<RectTransform>().anchoredPosition3D = localPos;
    }
}
