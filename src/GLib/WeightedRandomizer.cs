using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
    /// <summary>
    /// Simple class for weighted random probabilities.
    /// https://stackoverflow.com/questions/11205331/random-number-with-weighted-probability
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WeightedRandomizer<T>
    {
        class DataPair //Own class for readability
        {
            public T m_data;
            public int m_probabilityThreshold;
        }

        /// <summary>
        /// Thresholds are running sums in insertion order; weights 3, 1, 2 give 3, 4, 6 and m_range
        /// 6.
        /// </summary>
        private readonly List<DataPair> m_values;
        private int m_range;

        public WeightedRandomizer()
        {
            m_values = new List<DataPair>();
        }

        /// <summary>
        /// Add a weighted value for this object.
        /// </summary>
        /// <param name="data">Object of the weighted item.</param>
        /// <param name="value">Weighted value; higher value = higher weight.</param>
        public void AddObject(T data, int value)
        {
            // Zero or negative weights are accepted; zero makes that entry never picked, negative
            // can shadow later ones.
            if (m_values.Count == 0)
            {
                m_values.Add(new DataPair { m_data = data, m_probabilityThreshold = value });
                m_range = value;
            }
            else
            {
                int previous = m_values[m_values.Count - 1].m_probabilityThreshold;
                m_values.Add(new DataPair { m_data = data, m_probabilityThreshold = previous + value });
                m_range += value;
            }
        }

        /// <summary>
        /// Get a random value weighted by those added from AddObject(T data, int value)
        /// </summary>
        /// <returns>Returns the selected value.</returns>
        public T GetRandomValue()
        {
            // The int overload excludes m_range, so a roll of 0 to 5 against thresholds 3, 4, 6
            // picks the first for 0 to 2.
            int nRand = Random.Range(0, m_range);
            foreach (DataPair pair in m_values)
            {
                if (nRand < pair.m_probabilityThreshold)
                {
                    return pair.m_data;
                }
            }

            // Reached when nothing was added (Range(0, 0) returns 0) or weights were negative;
            // callers get default(T).
            return default(T);
        }

        public int Count => m_values.Count;
    }
}
