/*
 * Pairs a renderer object with an integer slot index.
 */
using UnityEngine;

public class PortraitIconData
{
    public RendererObject m_rendererObject;
    public int m_slotIndex;
}
