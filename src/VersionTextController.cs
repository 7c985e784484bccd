/*
 * Rebuilds a status string every frame and writes it into the Text component on the same
 * GameObject. The string starts with the version id. Once the database is loaded, it adds each
 * addon's localized name with its author in parentheses, followed by each database error wrapped
 * in a red rich-text color tag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class VersionTextController: MonoBehaviour {
    void Update() {
        StringBuilder versionText = new StringBuilder();
        versionText.Append(DebugControllerEngine.VERSION_ID);
        versionText.Append("\n");
        if (Database.Instance.Loaded) {
            if(Database.Instance.GetEntries<GameDBAddon>() != null) {
                int numberOfEntries = Database.Instance.GetEntries<GameDBAddon>().Length;
                int iterator = 0;
                foreach(GameDBAddon objectEntry in Database.Instance.GetEntries<GameDBAddon>())               {
                    iterator++;
                    versionText.Append(StringTable.GetInstance().GetLocalizedText(objectEntry.DatabaseID.ToString()));
                    if (!string.IsNullOrEmpty(objectEntry.Author))                   {
                        versionText.Append(" (");
                        versionText.Append(objectEntry.Author);
                        versionText.Append(")");
                    }
                    // Newlines go only between addons, so three addons give two breaks and no
                    // trailing one.
                    if(iterator < numberOfEntries)                  {
                        versionText.Append("\n");
                    }
                }
            }
            if (Database.sm_errors.Count > 0) {
                versionText.Append("\n");
            }
            // Errors are appended with no separator, so several of them run together on one line.
            foreach(string errorText in Database.sm_errors) {
                versionText.Append("<color=#ff6666>");
                versionText.Append(errorText);
                versionText.Append("</color>");
            }
            
        }
        GetComponent<Text>().text = versionText.ToString();
    }
}
