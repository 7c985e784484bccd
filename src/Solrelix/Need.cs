/*
 * Tracks one need's current value. Each time the value is lowered, it updates the owning
 * MoodComponent's satisfaction modifiers against two fixed thresholds.
 */
using System;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Need
    {
        /// <summary>
        /// A value below 80 drops the critical modifier, and a value below 50 adds the satisfied
        /// modifier.
        /// </summary>
        public const float NEED_LEVEL_CRITICAL = 80f;
        public const float NEED_LEVEL_SATISFIED = 50f;

        public GameDBPointer<GameDBNeed> m_gameDBNeed;
        public float m_currentValue;

        public Need()
        {
        }

        public Need( GameDBNeed gameDBNeed, float value )
        {
            m_gameDBNeed = gameDBNeed;
            m_currentValue = value;
        }

        public void Reduce( float value, MoodComponent moodComponent )
        {
            m_currentValue -= value;
            // Clamps at zero only, so a negative argument raises the value with no upper limit.
            m_currentValue = Math.Max( 0f, m_currentValue );

            if ( m_currentValue < NEED_LEVEL_CRITICAL && m_gameDBNeed.Entry.SatisfactionModifierCritical != null )
            {
                moodComponent.RemoveSatisfactionModifier( m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString() );
            }
            // Below 50 both branches run, since 50 is also under 80. Reducing 90 by 45 gives 45,
            // which removes the critical modifier and adds the satisfied one. Both checks repeat
            // on every call while the value is under the threshold, not only when it crosses.
            if ( m_currentValue < NEED_LEVEL_SATISFIED && m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null )
            {
                moodComponent.AddSatisfactionModifier( m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString() );
            }
        }

        public void ReduceRandomized( float value, MoodComponent moodComponent )
        {
            // Float Range includes both ends, so a value of 20 subtracts between 10 and 20.
            m_currentValue -= UnityEngine.Random.Range( value / 2f, value );
            m_currentValue = Math.Max( 0f, m_currentValue );

            if ( m_currentValue < NEED_LEVEL_CRITICAL && m_gameDBNeed.Entry.SatisfactionModifierCritical != null )
            {
                moodComponent.RemoveSatisfactionModifier( m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString() );
            }
            if ( m_currentValue < NEED_LEVEL_SATISFIED && m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null )
            {
                moodComponent.AddSatisfactionModifier( m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString() );
            }
        }

        public void Reset()
        {
            // Zeroes the value without calling MoodComponent, so modifiers set earlier stay as
            // they are.
            m_currentValue = 0;
        }
    }
}
