/*
 * Draws a four-slice staff pie chart for doctors, nurses, lab specialists and janitors, recomputed
 * every frame from the hospital's counts. Each group has its own radial-fill image whose fill ends
 * at the cumulative share of all groups up to and including it. Legend icons and count texts are
 * created once, under the doctors graph. They are then placed at each slice's angular midpoint,
 * icons on an outer ring and counts on an inner ring.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class StaffGraphController : MonoBehaviour {
    /// <summary>
    /// Radius, in UI units, of the ring where legend icons sit; the counts use the smaller
    /// TEXT_DISTANCE radius.
    /// </summary>
    public int LEGEND_DISTANCE = 72;
    public int TEXT_DISTANCE = 40;

    public GameObject m_graphCircularDoctors;
    public GameObject m_graphCircularNurses;
    public GameObject m_graphCircularLab;
    public GameObject m_graphCircularJanitors;
    public GameObject m_textTotalCount;
    private GameObject m_iconDoctors;
    private GameObject m_iconNurses;
    private GameObject m_iconLab;
    private GameObject m_iconJanitors;
    private GameObject m_textDoctorCount;
    private GameObject m_textNurseCount;
    private GameObject m_textLabCount;
    private GameObject m_textJanitorCount;

    public void Update() {
        int doctors = Hospital.Instance.CountDoctors();
        int nurses = Hospital.Instance.CountNurses();
        int labStaffs = Hospital.Instance.CountLabSpecialists();
        int janitors = Hospital.Instance.CountJanitors();
        int total = doctors + nurses + labStaffs + janitors;
        // Running cumulative count of the groups already drawn, used for slice midpoints and fill
        // ends.
        int value = 0;

        m_textTotalCount.GetComponent<Text>().text = "" + total;

        //Setup
        if(total == 0) {
            // With no staff only the doctors image is set full and the method returns, so the
            // legend is neither created nor moved.
            m_graphCircularDoctors.GetComponent<Image>().fillAmount = 1;
            return;
        }
        // Legend objects are created the first time staff exist; all eight are made together, so
        // checking one field is enough.
        if(m_iconDoctors == null) {
            m_iconDoctors = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconDoctors.transform.SetParent(m_graphCircularDoctors.transform);
            m_iconDoctors.GetComponent<IconController>().SetIcon(IconManager.ICON_DOCTOR);
            m_iconNurses = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconNurses.transform.SetParent(m_graphCircularDoctors.transform);
            m_iconNurses.GetComponent<IconController>().SetIcon(IconManager.ICON_NURSE);
            m_iconLab = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconLab.transform.SetParent(m_graphCircularDoctors.transform);
            m_iconLab.GetComponent<IconController>().SetIcon(IconManager.ICON_LAB);
            m_iconJanitors = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconJanitors.transform.SetParent(m_graphCircularDoctors.transform);
            m_iconJanitors.GetComponent<IconController>().SetIcon(IconManager.ICON_JANITOR);

            m_textDoctorCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textDoctorCount.transform.SetParent(m_graphCircularDoctors.transform);
            m_textNurseCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textNurseCount.transform.SetParent(m_graphCircularDoctors.transform);
            m_textLabCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textLabCount.transform.SetParent(m_graphCircularDoctors.transform);
            m_textJanitorCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textJanitorCount.transform.SetParent(m_graphCircularDoctors.transform);
        }

        //Doctor
        float helper = (float)(value + doctors/2.0f) / total;
        // helper is the slice midpoint as a fraction of the circle: the earlier cumulative count
        // plus half this group, over the total. E.g. with 2 doctors, 3 nurses and 5 others out of
        // 10, the doctor midpoint is 0.1.
        value = doctors;
        // 6.28 approximates 2π and turns the fraction into an angle. Sine gives x and cosine gives
        // y, measured clockwise from the top, so a fraction of 0.25 lands on the right at (72, 0).
        m_iconDoctors.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)Math.Sin(6.28f * helper), LEGEND_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textDoctorCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)Math.Sin(6.28f * helper), TEXT_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textDoctorCount.GetComponent<Text>().text = "" + doctors;
        // The fill ends at the cumulative share, e.g. 2/10 = 0.2 for doctors.
        m_graphCircularDoctors.GetComponent<Image>().fillAmount = (float)value / total;

        //Nurse
        helper = (float)(value + nurses / 2.0f) / total;
        // From here value accumulates, so each later fill also covers the earlier groups' share,
        // e.g. nurses fill to (2 + 3)/10 = 0.5.
        value += nurses;
        m_iconNurses.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)Math.Sin(6.28f * helper), LEGEND_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textNurseCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)Math.Sin(6.28f * helper), TEXT_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textNurseCount.GetComponent<Text>().text = "" + nurses;
        m_graphCircularNurses.GetComponent<Image>().fillAmount = (float)value / total;

        //Lab
        helper = (float)(value + labStaffs / 2.0f) / total;
        // With the example counts, the lab midpoint is (5 + 2.5)/10 = 0.75, which puts its icon on
        // the left at (-72, 0).
        value += labStaffs;
        m_iconLab.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)Math.Sin(6.28f * helper), LEGEND_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textLabCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)Math.Sin(6.28f * helper), TEXT_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textLabCount.GetComponent<Text>().text = "" + labStaffs;
        m_graphCircularLab.GetComponent<Image>().fillAmount = (float)value / total;

        //Janitor
        helper = (float)(value + janitors / 2.0f) / total;
        value += janitors;
        m_iconJanitors.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)Math.Sin(6.28f * helper), LEGEND_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textJanitorCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)Math.Sin(6.28f * helper), TEXT_DISTANCE * (float)Math.Cos(6.28f * helper));
        m_textJanitorCount.GetComponent<Text>().text = "" + janitors;
        // After janitors value equals total, so this fill is always 1 whenever any staff exist.
        m_graphCircularJanitors.GetComponent<Image>().fillAmount = (float)value / total;
    }
}
