/*
 * Builds fresh need lists with starting values, one for patients and one for staff. Each need is
 * looked up in Database.Instance by its ID string.
 */
using System.Collections.Generic;

namespace Solrelix
{
    public class NeedsFactory
    {
        public static List<Need> CreatePatientNeeds()
        {
            var needs = new List<Need>();
            // Patients get five needs in a fixed order. Each call builds new Need objects, so two
            // characters never share one.
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_HUNGER_PATIENT" ), 0 ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_BLADDER" ), 0 ) );
            // Integer Range excludes 25, so boredom starts between 5 and 24.
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_BOREDOM" ), UnityEngine.Random.Range( 5, 25 ) ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_DISCOMFORT" ), 50 ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_SATISFACTION" ), 50 ) );
            return needs;
        }

        public static List<Need> CreateEmployeeNeeds()
        {
            var needs = new List<Need>();
            // Staff get four needs. Bladder and satisfaction use the same database IDs as the
            // patient list.
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_HUNGER_STAFF" ), 0 ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_BLADDER" ), 0 ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_REST" ), 0 ) );
            needs.Add( new Need( Database.Instance.GetEntry<GameDBNeed>( "NEED_SATISFACTION" ), 50 ) );
            return needs;
        }
    }
}
