/*
 * Draws a two-part ring of waiting versus hospitalized patients each frame, with the total count
 * shown in the centre. An icon and a count label are placed at the middle of each part. Both parts
 * are filled Images whose fill amounts are cumulative fractions of the total. The four legend
 * objects are built on the first frame with a non-zero total and reused afterwards.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class PatientCircularGraphController : MonoBehaviour
{
    public GameObject m_graphCircularWaiting;
    public GameObject m_graphCircularHospitalized;
    public GameObject m_textTotalCount;
    private GameObject m_iconWaiting;       
    private GameObject m_iconHospitalized;

    private GameObject m_textWaitingCount;
    private GameObject m_textHospitalizedCount;

    public int LEGEND_DISTANCE = 72;
    public int TEXT_DISTANCE = 40; 

    // Update is called once per frame
	public void Update ()
	{
        int waiting = Hospital.Instance.CountWaitingPatients();
        int hospitalized = Hospital.Instance.CountHospitalizedPatients();
        int total = waiting + hospitalized;
        
        int currentCount = 0;

        m_textTotalCount.GetComponent<Text>().text = total.ToString();
        
        // With no patients, the waiting ring is filled and the method returns early. The
        // hospitalized ring, legend positions and counts keep their previous values, and the
        // legend objects are not created yet.
        if (total == 0)
        {
            m_graphCircularWaiting.GetComponent<Image>().fillAmount = 1;
            return;
        }

        // Only m_iconWaiting is tested because all four legend objects are created together, and
        // each is parented to the waiting ring.
        if (m_iconWaiting == null)
        {
            m_iconWaiting = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconWaiting.transform.SetParent(m_graphCircularWaiting.transform);
            m_iconWaiting.GetComponent<IconController>().SetIcon(IconManager.ICON_WAITING);

            m_iconHospitalized = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
            m_iconHospitalized.transform.SetParent(m_graphCircularWaiting.transform);
            m_iconHospitalized.GetComponent<IconController>().SetIcon(IconManager.ICON_HOSPITALIZED);

            m_textWaitingCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textWaitingCount.transform.SetParent(m_graphCircularWaiting.transform);



            m_textHospitalizedCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
            m_textHospitalizedCount.transform.SetParent(m_graphCircularWaiting.transform);

        }
		
		// The angle is the fraction of the circle at the middle of the segment. The factor 6.28
		// approximates two pi, and using sin for x and cos for y puts zero at the top and runs
		// clockwise. With 1 waiting and 3 hospitalized, waiting sits at 0.125, placing its icon
		// near (50.9, 50.9) at distance 72. Hospitalized sits at 2.5 / 4 = 0.625, near (-50.9,
		// -50.9).
		float angle = (currentCount + waiting / 2f) / total;
        currentCount = waiting;


		
		
		
		m_iconWaiting.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)System.Math.Sin((6.28f * angle)), LEGEND_DISTANCE * (float)System.Math.Cos((6.28f * angle)));



		m_textWaitingCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)System.Math.Sin((6.28f * angle)), TEXT_DISTANCE * (float)System.Math.Cos((6.28f * angle)));
        m_textWaitingCount.GetComponent<Text>().text = waiting.ToString();

        // The waiting fill is just waiting over the total, e.g. 0.25 in the example above.
        m_graphCircularWaiting.GetComponent<Image>().fillAmount = currentCount / (float)total;


        angle = (currentCount + hospitalized / 2f) / total;
        currentCount += hospitalized;

        m_iconHospitalized.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEGEND_DISTANCE * (float)System.Math.Sin((6.28f * angle)), LEGEND_DISTANCE * (float)System.Math.Cos((6.28f * angle)));

        
        m_textHospitalizedCount.GetComponent<RectTransform>().anchoredPosition = new Vector2(TEXT_DISTANCE * (float)System.Math.Sin((6.28f * angle)), TEXT_DISTANCE * (float)System.Math.Cos((6.28f * angle)));
	    m_textHospitalizedCount.GetComponent<Text>().text = hospitalized.ToString();

	    // Fills are cumulative, so the hospitalized fill is (waiting + hospitalized) / total,
	    // which is always 1 at this point.
	    m_graphCircularHospitalized.GetComponent<Image>().fillAmount = currentCount / (float)total;


	}
}
