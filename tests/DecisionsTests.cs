using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J20, J40, J41: notifications and the player's decisions on a patient, in a sandbox game with a
// staffed clinic, behind the launch check.
public class DecisionsTests
{
    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    // J20: the hospital's opening hours reaches the log (at its default level LOG, no popup); a click on it
    // shows it as a popup, whose level button switches the notification to POPUP and saves that to the
    // player's prefs; the next one pauses the game in a popup until OK. An unknown ID is dropped.
    [Fact]
    public void ANotificationReachesTheLogAndAtItsLevelThePopupAndTheLevelPersists()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            PatientVisitTests.StartWithClinic(out doctor);
            NotificationManager notifications = NotificationManager.GetInstance();
            NotificationPanelController log = NotificationPanelController.Instance;
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => notifications.m_messages.Any(m => m.m_textTitleLocID == "NOTIF_OPEN_FOR_PATIENTS"), 50));
            EngineLoop.RunFrame();
            GameObject row = log.m_notificationMessagePanels[0];
            Assert.True(row.activeSelf);
            Assert.Equal("NOTIF_OPEN_FOR_PATIENTS", notifications.m_messages.Last().m_textTitleLocID);
            Assert.False(log.m_popupPanel.activeSelf);

            Click(row.transform.Find("MainButton").gameObject);
            EngineLoop.RunFrames(2);
            PopupPanelController popup = log.m_popupPanel.GetComponent<PopupPanelController>();
            Assert.True(popup.gameObject.activeSelf);
            Click(popup.m_messageLevelTooltipArea);
            Assert.Equal(NotificationLevel.POPUP, PlayerProfile.Instance.GetNotificationLevel("NOTIF_OPEN_FOR_PATIENTS"));
            Assert.Contains("<pref key=\"NOTIF_OPEN_FOR_PATIENTS\" type=\"string\">POPUP</pref>", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.xml")));
            Click(popup.m_buttonClose);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);

            notifications.AddMessage(null, "NOTIF_NO_SUCH_NOTIFICATION");
            notifications.AddMessage(null, "NOTIF_OPEN_FOR_PATIENTS");
            EngineLoop.RunFrame();
            Assert.Equal(2, notifications.m_messages.Count(m => m.m_textTitleLocID == "NOTIF_OPEN_FOR_PATIENTS"));
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            // The level cycles POPUP -> NONE -> LOG (its default again, for the next games of this process).
            Click(popup.m_messageLevelTooltipArea);
            Click(popup.m_messageLevelTooltipArea);
            Assert.Equal(NotificationLevel.LOG, PlayerProfile.Instance.GetNotificationLevel("NOTIF_OPEN_FOR_PATIENTS"));
            Click(popup.m_buttonC);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);
            Assert.NotEqual(0, GameTimeController.Instance.TimeMultiplier);

            Click(log.m_clearAllButton);
            Assert.Empty(notifications.m_messages);
            SandboxTests.ExitToMenu();
        });
    }
}
