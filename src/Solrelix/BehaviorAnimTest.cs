/*
 * Test behavior that walks its entity around a fixed loop of eight waypoints placed around a start
 * tile. When the walk component becomes idle, the next waypoint is issued; when the list runs out
 * it is rebuilt, so the loop repeats forever.
 */
using GLib;
using System.Collections.Generic;

namespace Solrelix
{
    public class BehaviorAnimTest : Behavior
    {
        private Vector2i m_startPosition;
        private List<Vector2i> m_destinations;
        /// <summary>
        /// Spacing in tiles: from a start of (10,10) the loop visits (12,10), (14,12), (14,14),
        /// (12,16), (10,16), (8,14), (8,12) and back to (10,10).
        /// </summary>
        private const int DISTANCE = 2;

        public BehaviorAnimTest(Entity entity, Vector2i startPosition) : base(entity)
        {
            m_startPosition = startPosition;
            m_destinations = new List<Vector2i>();
        }

        public override void AddToHospital()
        {
            // No scheduling
        }

        public override void Update(float deltaTime)
        {
            // Refilling the list only when it is empty restarts the loop after the final waypoint,
            // which is the start tile itself.
            if (m_destinations.Count == 0)
            {
                m_destinations.Add(m_startPosition + new Vector2i(DISTANCE, 0));
                m_destinations.Add(m_startPosition + new Vector2i(DISTANCE * 2, DISTANCE));
                m_destinations.Add(m_startPosition + new Vector2i(DISTANCE * 2, DISTANCE * 2));
                m_destinations.Add(m_startPosition + new Vector2i(DISTANCE , DISTANCE * 3));
                m_destinations.Add(m_startPosition + new Vector2i(0, DISTANCE * 3));
                m_destinations.Add(m_startPosition + new Vector2i(-DISTANCE, DISTANCE * 2));
                m_destinations.Add(m_startPosition + new Vector2i(-DISTANCE, DISTANCE));
                m_destinations.Add(m_startPosition);
            }

            // Only one destination is sent per idle moment; it is removed from the front so the
            // next idle update takes the following waypoint.
            if (!m_entity.GetComponent<WalkComponent>().IsBusy())
            {
                var nextDest = m_destinations[0];

                m_entity.GetComponent<WalkComponent>().SetDestination(nextDest, 0, MovementType.WALKING);
                m_destinations.RemoveAt(0);
            }
        }

        public override void ReceiveMessage(Message message)
        {
        }

        public override bool IsFree()
        {
            return true;
        }

        public override bool IsHidden()
        {
            return false;
        }

        public override string GetProfilerName()
        {
            return "Hospital::UpdateCharacterAnimTest";
        }

    }
}
