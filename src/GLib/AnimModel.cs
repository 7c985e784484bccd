using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using UnityEngine;

namespace GLib
{
    /// <summary>
    /// A 2D skeletal model read from an AnimModel XML file: the bones (in Bone elements, parents
    /// first) and the slices they carry (in Slice elements), and the name of the texture the
    /// slices are cut from. The texture itself is loaded by StreamingAssetManager.
    /// </summary>
    public class AnimModel
    {
        public string m_filename;
        public string m_textureFilename;
        /// <summary>
        /// Pixel size of the texture, to turn the slices' pixel rectangles into UVs.
        /// </summary>
        public float m_textureWidth;
        public float m_textureHeight;
        public AnimModelSkeleton m_skeleton;
        public List<AnimModelSlice> m_slices;

        /// <summary>
        /// The file path is relative to StreamingAssets. A texture filename given here replaces the
        /// one named in the file.
        /// </summary>
        public AnimModel(string file, string textureFilename)
        {
            m_filename = file;
            m_skeleton = new AnimModelSkeleton();
            m_slices = new List<AnimModelSlice>();

            string filePath = Application.streamingAssetsPath + "/" + file;
            XmlReader xmlReader = XmlReader.Create(new StringReader(File.ReadAllText(filePath)));
            xmlReader.ReadToDescendant("AnimModel");
            m_textureFilename = textureFilename ?? xmlReader.GetAttribute("Texture");
            m_textureWidth = GetFloatAttribute(xmlReader, "TextureWidth", 1.0f);
            m_textureHeight = GetFloatAttribute(xmlReader, "TextureHeight", 1.0f);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (xmlReader.Name == "Bone")
                {
                    AnimModelBone bone = new AnimModelBone();
                    bone.m_id = xmlReader.GetAttribute("ID");
                    bone.m_parentID = xmlReader.GetAttribute("Parent");
                    bone.m_position = new Vector2f(GetFloatAttribute(xmlReader, "X", 0.0f), GetFloatAttribute(xmlReader, "Y", 0.0f));
                    bone.m_rotation = GetFloatAttribute(xmlReader, "Rotation", 0.0f);
                    bone.m_scale = new Vector2f(GetFloatAttribute(xmlReader, "ScaleX", 1.0f), GetFloatAttribute(xmlReader, "ScaleY", 1.0f));
                    m_skeleton.addBone(bone);
                }
                else if (xmlReader.Name == "Slice")
                {
                    AnimModelSlice slice = new AnimModelSlice();
                    slice.m_id = xmlReader.GetAttribute("ID");
                    slice.m_parentBoneID = xmlReader.GetAttribute("Bone");
                    slice.m_index = m_slices.Count;
                    slice.m_position = new Vector2f(GetFloatAttribute(xmlReader, "X", 0.0f), GetFloatAttribute(xmlReader, "Y", 0.0f));
                    slice.m_rotation = GetFloatAttribute(xmlReader, "Rotation", 0.0f);
                    slice.m_width = GetFloatAttribute(xmlReader, "Width", 0.0f);
                    slice.m_height = GetFloatAttribute(xmlReader, "Height", 0.0f);
                    slice.m_textureX = GetFloatAttribute(xmlReader, "TextureX", 0.0f);
                    slice.m_textureY = GetFloatAttribute(xmlReader, "TextureY", 0.0f);
                    slice.m_order = (int)GetFloatAttribute(xmlReader, "Order", 0.0f);
                    m_slices.Add(slice);
                }
            }

            // Slices may name bones listed after them, so they are joined once all bones are read.
            foreach (AnimModelSlice slice in m_slices)
            {
                slice.m_parentBoneIndex = m_skeleton.getBoneIndex(slice.m_parentBoneID);
                if (slice.m_parentBoneIndex < 0)
                {
                    Debug.LogError("[Animlib] [AnimModel] - slice " + slice.m_id + " has no bone " + slice.m_parentBoneID + " in " + file);
                }
            }
        }

        /// <summary>
        /// Numbers are read with the invariant culture, as Animation does, so "1.5" reads the same
        /// under any system locale; a missing attribute gives the default.
        /// </summary>
        public static float GetFloatAttribute(XmlReader reader, string name, float defaultValue)
        {
            string value = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return float.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
