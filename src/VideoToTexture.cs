/*
 * Plays the VideoPlayer on this object in a loop into a 1920x1080 RenderTexture that the RawImage
 * on the same object displays. Every frame, it resizes that image to cover the screen at 16:9.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoToTexture : MonoBehaviour
{
    RenderTexture m_renderTexture;

    void Start()
    {
        // The third argument, 16, is the depth buffer's bit count.
        m_renderTexture = new RenderTexture(1920, 1080, 16, RenderTextureFormat.ARGB32);
        m_renderTexture.name = "VideoRenderTexture";

        VideoPlayer player = gameObject.GetComponent<VideoPlayer>();

        player.targetTexture = m_renderTexture;
        GetComponent<RawImage>().texture = m_renderTexture;

        player.playOnAwake = false;
        player.isLooping = true;
        
        player.Play();
    }

    void Update()
    {
        // Scale video to screen size
        if ((float)Screen.width / (float) Screen.height < 1.77777777777f)
        {
            // On screens narrower than 16:9, the height matches the screen and the width
            // overflows, so 1440x1080 gives 1920x1080 before the UI scale is divided out.
            GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.height * 16.0f / 9.0f, Screen.height) / UIManager.GetUIScale();
        }
        else
        {
            // On screens at or wider than 16:9, the width matches the screen and the height
            // overflows, so 2560x1080 gives 2560x1440 before the UI scale is divided out.
            GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.width * 9.0f / 16.0f) / UIManager.GetUIScale();
        }
    }
}
