/// <summary>
/// Holds tutorial state meant to be serialized: which tutorial UI elements are visible, the current
/// message and its display progress, a pending random event, and the current in-game tutorial page.
/// </summary>
public class TutorialControllerPersistentData
{
    // Serialized

    public FakeMap<TutorialUIElements, bool> m_uiElementsVisible;
    public bool m_pausedByTutorial;
    public string m_currentMessageLocID;
    public string m_currentMessageParameter;
    public int m_currentMessageIconID;
    public int m_currentMessageCharacterCounter;
    public bool m_currentMessageNextButton;

    public bool m_randomEventTrigger;
    public bool m_randomEventTriggered;
    public bool m_randomEventNotification;
    public float m_randomEventTriggerTime;
    public float m_randomEventCooldownTime;
    public GameDBEvent m_randomEvent;
    public int m_randomEventVariant;

    public GameDBPointer<GameDBIngameTutorial> m_ingameTutorial;
    public int m_ingameTutorialPage;

    public TutorialControllerPersistentData()
    {
        // Every TutorialUIElements value is first put as false. The game time panel, game mode
        // panel, events and objectives, and schedules entries are then put as true, so they start
        // visible.
        m_uiElementsVisible = new FakeMap<TutorialUIElements, bool>();
        foreach (TutorialUIElements element in System.Enum.GetValues(typeof(TutorialUIElements)))
        {
            m_uiElementsVisible.Put(element, false);
        }
        m_uiElementsVisible.Put(TutorialUIElements.StandardUIGameTimePanel, true);
        m_uiElementsVisible.Put(TutorialUIElements.StandardUIGameModePanel, true);
        m_uiElementsVisible.Put(TutorialUIElements.EventsAndObjectives, true);
        m_uiElementsVisible.Put(TutorialUIElements.Schedules, true);
    }
}
