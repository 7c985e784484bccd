/*
 * Holds a named keyframe animation with a length, key frames kept sorted by time, and timed
 * events. It is built either empty from a length or from an XML file under the streaming assets
 * folder, which is read in two passes: one for key frames and one for events. clone makes deep
 * copies, and setLength rescales the key frame times.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.IO;

using UnityEngine;

namespace GLib
{
  public class Animation
  {
    public string m_name;
    public float m_length;
    public List<KeyFrame> m_keyFrames;
    public List<AnimationEvent> m_events;

    public Animation(float length)
    {
      m_length = length;
      m_keyFrames = new List<KeyFrame>();
      m_events = new List<AnimationEvent>();
    }

    public Animation(string file)
    {
      // File.ReadAllText throws if the file is missing. Length is parsed with the invariant
      // culture, so a dot decimal separator works under any locale.
      string filePath = Application.streamingAssetsPath + "/" + file;
      string xml = File.ReadAllText(filePath);
      XmlReader xmlReader = XmlReader.Create(new StringReader(xml));
      xmlReader.ReadToDescendant("Animation");
      m_name = xmlReader.GetAttribute("Name");
      m_length = float.Parse(xmlReader.GetAttribute("Length"), CultureInfo.InvariantCulture);

      m_keyFrames = new List<KeyFrame>();
      m_events = new List<AnimationEvent>();

      if (xmlReader.ReadToDescendant("KeyFrame"))
      {
        do
        {
          // KeyFrame reads its values from the outer reader while it sits on the start tag.
          // Closing the subtree reader then leaves the outer reader on this element's end tag,
          // which ReadToNextSibling needs in order to reach the next KeyFrame.
          XmlReader inner = xmlReader.ReadSubtree();
          inner.Read();
          addKeyframe(createKeyFrame(xmlReader));
          inner.Close();
        }
        while (xmlReader.ReadToNextSibling("KeyFrame"));
      }

      // A fresh reader over the same text finds the first Event anywhere in the document, then
      // visits only that element's siblings.
      XmlReader eventReader = XmlReader.Create(new StringReader(xml));
      if (eventReader.ReadToDescendant("Event"))
      {
        do
        {
          XmlReader inner = eventReader.ReadSubtree();
          inner.Read();
          m_events.Add(new AnimationEvent(eventReader));
          inner.Close();
        }
        while (eventReader.ReadToNextSibling("Event"));
      }
      eventReader.MoveToElement();

      sortKeyFrames();
    }

    public Animation clone()
    {
      // The copy is built from the length alone, so its m_name is not set.
      Animation animation = new Animation(m_length);
      foreach (KeyFrame keyFrame in m_keyFrames)
      {
        animation.m_keyFrames.Add(new KeyFrame(keyFrame));
      }
      foreach (AnimationEvent keyFrame in m_events)
      {
        animation.m_events.Add(new AnimationEvent(keyFrame));
      }

      return animation;
    }

    public KeyFrame createKeyFrame(XmlReader reader)
    {
      return new KeyFrame(reader);
    }

    public void addKeyframe(KeyFrame keyFrame)
    {
      m_keyFrames.Add(keyFrame);
      sortKeyFrames();
    }

    public void sortKeyFrames()
    {
      m_keyFrames.Sort(delegate(KeyFrame keyFrame, KeyFrame keyFrame2)
      {
        // Sorts ascending by time; for example, times 0.8, 0.2, 0.5 become 0.2, 0.5, 0.8.
        return keyFrame.m_fTime < keyFrame2.m_fTime ? -1 : 1;
      });
    }

    public void setLength(float length)
    {
      // Example: changing length from 2 to 4 gives a factor of 2, so a key frame at 0.5 moves to
      // 1.0. Event times are not scaled.
      float factor = length / m_length;
      m_length = length;
      foreach (KeyFrame keyFrame in m_keyFrames)
        keyFrame.m_fTime *= factor;
    }
  }
}
