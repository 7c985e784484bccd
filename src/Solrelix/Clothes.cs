/*
 * Holds one character's outfit: a clothing style, a top, a bottom and shoes, plus three colour
 * vectors. The style constructor picks each garment at random from the style's allowed arrays. It
 * then draws the coat colour from range settings B, and the top and pants colours from range
 * settings A. A garment flagged SingleColor reuses the coat colour instead. The copy constructor
 * duplicates an existing outfit without drawing anything, and the empty constructor leaves the
 * fields for XML deserialization to fill.
 */
using System;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Clothes
    {
        public GameDBPointer<GameDBClothingStyle> m_gameDBClothingStyle;
        public GameDBPointer<GameDBClothes> m_top;
        public GameDBPointer<GameDBClothes> m_bottom;
        public GameDBPointer<GameDBClothes> m_shoes;

        /// <summary>
        /// Each vector holds hue, saturation and value in x, y and z, as drawn in the style
        /// constructor.
        /// </summary>
        public UnityEngine.Vector3 m_colorClothesCoat;
        public UnityEngine.Vector3 m_colorClothesTop;
        public UnityEngine.Vector3 m_colorClothesPants;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; every field stays null or zero
        /// until deserialization assigns it.
        /// </summary>
        public Clothes()
        {
        }

        public Clothes( GameDBClothingStyle gameDBClothingStyle )
        {
            // The argument becomes a database pointer here, and every later step reads the style
            // back through m_gameDBClothingStyle.Entry.
            m_gameDBClothingStyle = gameDBClothingStyle;

            //randomize clothes
            m_top = m_gameDBClothingStyle.Entry.AllowedTops[UnityEngine.Random.Range( 0, m_gameDBClothingStyle.Entry.AllowedTops.Length ) ].Entry;
            // Integer Random.Range excludes its upper bound, so with four allowed bottoms the
            // index is 0 to 3. An empty array gives Range(0, 0), which returns 0, and the indexing
            // then throws.
            m_bottom = m_gameDBClothingStyle.Entry.AllowedBottoms[ UnityEngine.Random.Range( 0, m_gameDBClothingStyle.Entry.AllowedBottoms.Length ) ].Entry;
            m_shoes = m_gameDBClothingStyle.Entry.AllowedShoes[ UnityEngine.Random.Range( 0, m_gameDBClothingStyle.Entry.AllowedShoes.Length ) ].Entry;

            //randomize clothes colors - B is main coat
            m_colorClothesCoat = new UnityEngine.Vector3(
                UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.HueMax ),
                UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.SaturationMax ),
                UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.ValueMax ) );

            //randomize clothes colors - A is top
            if ( m_top.Entry.SingleColor )
            {
                // The SingleColor check reads m_top, so the garments must be chosen before the
                // colours. The float Range calls include both bounds.
                m_colorClothesTop = m_colorClothesCoat;
            }
            else
            {
                // Top and pants each draw separately from range settings A, so they can differ
                // even under the same style.
                m_colorClothesTop = new UnityEngine.Vector3(
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMax ),
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMax ),
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMax ) );
            }

            //randomize clothes colors - A is pants
            if ( m_bottom.Entry.SingleColor )
            {
                m_colorClothesPants = m_colorClothesCoat;
            }
            else
            {
                m_colorClothesPants = new UnityEngine.Vector3(
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMax ),
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMax ),
                    UnityEngine.Random.Range( m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMax ) );
            }
        }

        public Clothes( Clothes clothes )
        {
            m_gameDBClothingStyle = clothes.m_gameDBClothingStyle;
            // Reads each source pointer's Entry and wraps it again, so the source must have all
            // three garments set. Vector3 is a struct, so the colour assignments below copy
            // values.
            m_top = clothes.m_top.Entry;
            m_bottom = clothes.m_bottom.Entry;
            m_shoes = clothes.m_shoes.Entry;
            m_colorClothesCoat = clothes.m_colorClothesCoat;
            m_colorClothesPants = clothes.m_colorClothesPants;
            m_colorClothesTop = clothes.m_colorClothesTop;
        }
    }
}
