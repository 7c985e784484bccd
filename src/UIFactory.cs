/*
 * Static UI helpers: one builds a square Image icon that carries a HoverTooltipDelay, one moves an
 * object under the nearest Canvas ancestor, and one gives a rough estimate of text width.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFactory
{
	public static GameObject CreateIconWithTooltip(GameObject parent, int sizePixels)
	{
		GameObject iconWithTooltip = GameObjectManager.CreateGameObject("IconWithTooltip", parent);
		iconWithTooltip.AddComponent<RectTransform>();
		iconWithTooltip.AddComponent<Image>();
		iconWithTooltip.AddComponent<HoverTooltipDelay>();
		// With both anchors at (0, 1), the icon is pinned to its parent's top-left corner and
		// sizeDelta equals its size in pixels.
		iconWithTooltip.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1.0f);
        iconWithTooltip.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1.0f);

		iconWithTooltip.GetComponent<RectTransform>().sizeDelta = new Vector2(sizePixels, sizePixels);
		return iconWithTooltip;
	}

	public static void SetParentToCanvas(GameObject gameObject, GameObject currentParent)
    {
		// The search checks currentParent itself first and must reach a Canvas. If there is no
		// Canvas above it, transform.parent becomes null and reading gameObject throws.
		while (currentParent.GetComponent<Canvas>() == null) {
			currentParent = currentParent.transform.parent.gameObject;
		}

		gameObject.transform.SetParent(currentParent.transform);
	}

	/// <summary>
	/// Each character counts as half the font size, with four extra characters of padding. For
	/// example, "Hello" at size 20 gives (5 + 4) * 20 * 0.5 = 90.
	/// </summary>
	public static float GetTextWidthEstimate(string text, int fontSize)
	{
		// calculate estimated length
		return (text.Length + 4) * fontSize * 0.5f;
	}
}
