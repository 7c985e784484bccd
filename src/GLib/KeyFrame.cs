using System;
using System.Globalization;
using System.Xml;

namespace GLib
{
    /// <summary>
    /// A pose at a time of an animation, read from a KeyFrame element: Time in seconds, an optional
    /// Interpolation (a GLib.Interpolation name, LINEAR when absent) for the way to the next key
    /// frame, and one Bone element per bone it moves.
    /// </summary>
    public class KeyFrame
    {
        public float m_fTime;
        public Interpolation m_interpolation;
        public AnimModelPose m_pose;

        public KeyFrame(KeyFrame keyFrame)
        {
            m_fTime = keyFrame.m_fTime;
            m_interpolation = keyFrame.m_interpolation;
            m_pose = new AnimModelPose(keyFrame.m_pose);
        }

        /// <summary>
        /// The reader is on the KeyFrame element and is left on its end.
        /// </summary>
        public KeyFrame(XmlReader reader)
        {
            m_fTime = float.Parse(reader.GetAttribute("Time"), CultureInfo.InvariantCulture);
            string interpolation = reader.GetAttribute("Interpolation");
            m_interpolation = string.IsNullOrEmpty(interpolation) ? Interpolation.LINEAR : (Interpolation)Enum.Parse(typeof(Interpolation), interpolation);
            m_pose = new AnimModelPose();
            m_pose.readBoneTransforms(reader);
        }
    }
}
