/*
 * Holds a width-by-height grid of booleans that the XML serializer can save and restore. Only the
 * true cells are written, each as a V element with X and Y attributes under a Values element, and
 * ReadXml rebuilds the grid from them. GetValueCount counts the set cells. GetBiggestArea grows a
 * rectangle from each set cell with GetArea and keeps the one with the largest square side.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.Analytics;
using GLib;

namespace Solrelix
{
    public class BoolArraySerializable : IXmlSerializable
    {
        public int m_sizeX;
        public int m_sizeY;
        public bool[,] m_data;

        /// <summary>
        /// A non-positive size leaves m_data null and only logs a warning. With full true, every
        /// cell starts set.
        /// </summary>
        public BoolArraySerializable(int sizeX, int sizeY, bool full = false)
        {
            m_sizeX = sizeX;
            m_sizeY = sizeY;
            if (sizeX > 0 && sizeY > 0)
            {
                m_data = new bool[sizeX, sizeY];
                if (full)
                {
                    for (int i = 0; i < m_sizeX; i++)
                    {
                        for (int j = 0; j < m_sizeY; j++)
                        {
                            m_data[i, j] = true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("Zero size bool array!");
            }
        }

        /// <summary>
        /// Parameterless constructor for the XML serializer; ReadXml allocates the grid.
        /// </summary>
        public BoolArraySerializable()
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // The sizes go on the element the serializer has already opened, which is why ReadXml
            // can read them before moving the reader.
            writer.WriteAttributeString("Width", string.Empty + m_sizeX);
            writer.WriteAttributeString("Height", string.Empty + m_sizeY);

            writer.WriteStartElement("Values");
            try
            {
                for (int i = 0; i < m_sizeX; i++)
                {
                    for (int j = 0; j < m_sizeY; j++)
                    {
                        // Sparse output: a 3x2 grid with only (1,0) set writes one V element with
                        // X 1 and Y 0.
                        if (m_data[i, j])
                        {
                            writer.WriteStartElement("V");
                            writer.WriteAttributeString("X", i.ToString());
                            writer.WriteAttributeString("Y", j.ToString());
                            writer.WriteEndElement();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A grid smaller than the stated size throws inside the loops. Catching it here
                // lets the Values element still be closed, so the XML stays well formed.
                Debug.LogError("BoolArraySerializable WriteXml() mismatch between size and data!");
                AnalyticsManager.Instance.CreateEvent("core.HandledError", "core.ErrorType", "BoolArraySerializable " + e.Message);
            }

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader readerMap)
        {
            // The starting depth lets the cleanup below skip any unread content of this element.
            int depth = readerMap.Depth;
            m_sizeX = int.Parse(readerMap.GetAttribute("Width"));
            m_sizeY = int.Parse(readerMap.GetAttribute("Height"));
            // Every cell starts false; only the listed coordinates are set.
            m_data = new bool[m_sizeX, m_sizeY];

            if (readerMap.ReadToDescendant("Values"))
            {
                // Subtree readers limit each step to one element, and closing one moves its parent
                // past that element.
                XmlReader readerValues = readerMap.ReadSubtree();
                readerValues.Read();

                if (readerValues.ReadToDescendant("V"))
                {
                    do
                    {
                        XmlReader readerValue = readerValues.ReadSubtree();
                        readerValue.Read();

                        int x = int.Parse(readerValue.GetAttribute("X"));
                        int y = int.Parse(readerValue.GetAttribute("Y"));
                        m_data[x, y] = true;

                        readerValue.Close();
                    } while (readerValues.ReadToNextSibling("V"));
                }
                readerValues.Close();
            }
            // XmlSerializer reads on after the element: leave the reader past its end tag.
            while (readerMap.Depth > depth) readerMap.Read();
            readerMap.Read();
        }

        public int GetValueCount()
        {
            int result = 0;
            for (int i = 0; i < m_sizeX; i++)
            {
                for (int j = 0; j < m_sizeY; j++)
                {
                    if (m_data[i, j])
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        public Range2i GetBiggestArea()
        {
            int width = 0;
            int height = 0;
            int finalWidth = 0;
            int finalHeight = 0;
            int posX = 0;
            int posY = 0;
            for (int xp = 0; xp < m_sizeX; xp++)
            {
                for (int yp = 0; yp < m_sizeY; yp++)
                {
                    Vector2i area = GetArea(xp, yp);
                    // Only set cells are scored, by the side of the largest square inside their
                    // grown rectangle; finalWidth holds that score, not a width.
                    int newSize = m_data[xp, yp] ? Math.Min(area.m_x, area.m_y) : 0;
                    // The strict comparison keeps the first cell found on ties.
                    if (newSize > finalWidth)
                    {
                        finalWidth = newSize;
                        width = area.m_x;
                        height = area.m_y;
                        posX = xp;
                        posY = yp;
                    }
                }
            }
            // The end corner is exclusive: area 4x3 at (2,3) gives (2,3) to (6,6). With no set
            // cell, the result is (0,0) to (0,0).
            return new Range2i(new Vector2i(posX, posY), new Vector2i(posX + width, posY + height));
        }

        /// <summary>
        /// Grows greedily from (x,y) without checking that start cell, which the caller does. Each
        /// round tries the shorter side first, adding a column at x+width over the current rows or
        /// a row at y+height over the current columns, and stops when neither fits. In an all-set
        /// 2x3 block from its corner, it goes 1x1, 2x1, 2x2, 2x3, then stops.
        /// </summary>
        private Vector2i GetArea(int x, int y)
        {
            int width = 1;
            int height = 1;
            bool done = true;
            while (done)
            {
                done = false;
                if (width <= height)
                {
                    bool failed = false;
                    for (int j = y; j < y + height; j++)
                    {
                        // The bounds tests come before the array read, so short-circuiting keeps
                        // the index in range.
                        if (j >= m_sizeY || x + width >= m_sizeX || !m_data[x + width, j])
                        {
                            failed = true;
                            break;
                        }
                    }
                    if (!failed)
                    {
                        done = true;
                        width++;
                    }
                    else
                    {
                        failed = false;
                        for (int i = x; i < x + width; i++)
                        {
                            if (i >= m_sizeX || y + height >= m_sizeY || !m_data[i, y + height])
                            {
                                failed = true;
                                break;
                            }
                        }
                        if (!failed)
                        {
                            done = true;
                            height++;
                        }
                    }
                }
                else
                {
                    bool failed = false;
                    for (int i = x; i < x + width; i++)
                    {
                        if (i >= m_sizeX || y + height >= m_sizeY || !m_data[i, y + height])
                        {
                            failed = true;
                            break;
                        }
                    }
                    if (!failed)
                    {
                        done = true;
                        height++;
                    }
                    else
                    {
                        failed = false;
                        for (int j = y; j < y + height; j++)
                        {
                            if (j >= m_sizeY || x + width >= m_sizeX || !m_data[x + width, j])
                            {
                                failed = true;
                                break;
                            }
                        }
                        if (!failed)
                        {
                            done = true;
                            width++;
                        }
                    }
                }
            }
            return new Vector2i(width, height);
        }
    }
}
