/*
 * Holds one timed animation event (its time, integer type and ID), copied from another event or
 * read from XML attributes.
 */
using System;
using System.Globalization;
using System.Xml;

namespace GLib
{
  public class AnimationEvent
  {
    public const int ANIMATION_EVENT_TYPE_ACTION = 0;
    public const int ANIMATION_EVENT_TYPE_SOUND = 1;

    public float m_time;
    public int m_type;
    public string m_id;

    public AnimationEvent(AnimationEvent animationEvent)
    {
      m_time = animationEvent.m_time;
      m_type = animationEvent.m_type;
      m_id = animationEvent.m_id;
    }

    public AnimationEvent(XmlReader reader)
    {
      m_time = float.Parse(reader.GetAttribute("Time"), CultureInfo.InvariantCulture);
      // Type is parsed with the current culture, unlike Time.
      m_type = int.Parse(reader.GetAttribute("Type"));
      m_id = reader.GetAttribute("ID");
    }
  }
}
