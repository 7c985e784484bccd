/*
 * Fills a list with one button per enabled medical condition, sorted by localized name, once the
 * streaming assets are ready. Clicking a button spawns a character of the active department's type
 * on the ground floor, passing that condition's database ID. The character is marked as coming
 * from the level and added to the floor, and a sound plays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class CreateDiagnosisListController : MonoBehaviour {
    public GameObject m_prefabButton;

    public List<GameObject> m_buttons;
    private bool m_initialized = false;

    public void Update () {
        // Polled every frame until the assets are ready; m_initialized makes sure the list is
        // built only once.
        if (StreamingAssetManager.GetInstance().IsReady() && !m_initialized) {
            m_buttons = new List<GameObject> ();

            // The height reserves 21 units per condition plus one extra row, and disabled
            // conditions are counted too; e.g. 10 conditions give a height of 231.
            GetComponent<RectTransform> ().sizeDelta = new Vector2 (GetComponent<RectTransform>().sizeDelta.x, ( Database.Instance.GetEntries<GameDBMedicalCondition>().Length + 1 ) * 21 );

            List<GameDBMedicalCondition> conditionList = new List< GameDBMedicalCondition > ();
            conditionList.AddRange ( Database.Instance.GetEntries<GameDBMedicalCondition>() );
            // Sorted by localized text using case-insensitive ordinal comparison, so the order
            // follows the current language rather than database order.
            conditionList.Sort ( ( GameDBMedicalCondition diagnosis1, GameDBMedicalCondition diagnosis2 ) => 
                string.Compare ( StringTable.GetInstance().GetLocalizedText ( diagnosis1 ), StringTable.GetInstance().GetLocalizedText ( diagnosis2 ), System.StringComparison.OrdinalIgnoreCase ) );
            foreach (GameDBMedicalCondition medicalCondition in conditionList) {
                if (!medicalCondition.Disabled ) {
                    AddPanel ( medicalCondition );
                }
            }
            
            m_initialized = true;
        }
    }

    private void AddPanel ( GameDBMedicalCondition medicalCondition ) {
        GameObject panel = Instantiate ( m_prefabButton );
        panel.transform.SetParent ( gameObject.transform );
        // Each row sits 21 units below the last one, based on the number of buttons already added.
        // The first row is at -21, and skipped disabled entries leave no gaps.
        panel.transform.localPosition = new Vector3 ( 110, -( m_buttons.Count + 1 ) * 21, 0 );
        panel.GetComponent<Button> ().onClick.AddListener ( () => {
            Entity newPatient = SolrelixEntityFactory.CreateCharacterByEntityType(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType(), Hospital.Instance.GetGroundFloor(), new Vector2i(2, 2), 1, medicalCondition.DatabaseID.ToString());
            // The patient is marked as coming from the level before it is added to the floor.
            newPatient.GetComponent<Solrelix.BehaviorPatient>().m_state.m_fromLevel = true;
            Hospital.Instance.GetGroundFloor().AddCharacter(newPatient);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_ROOM", 1f);
        });
        panel.GetComponentInChildren<Text> ().text = StringTable.GetInstance().GetLocalizedText ( medicalCondition );

        ((RectTransform)panel.transform).localScale = Vector3.one;
        m_buttons.Add ( panel );
    }
}
