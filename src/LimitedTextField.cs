using UnityEngine;
using System.Text.RegularExpressions;

public class LimitedTextField : MonoBehaviour
{
    // Update is called once per frame
    public void Update ()
    {
        // Rewrites the field text every frame, so forbidden characters are replaced right after
        // they are typed.
        var inputField = gameObject.GetComponent<UnityEngine.UI.InputField>();
        if (inputField != null)
        {
			inputField.text = ToSafeFilename (inputField.text);
        }
        else
        {
            Debug.LogError("No input field!");
        }
    }

	public static string ToSafeFilename(string text)
	{
		// this uses slow reg expressions!

		// But, catch bug: 3DS edits the ini files for OSK to not filter anything
		var setting = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SKIP_STRICT_FILENAME_CHECK");
		// Strict mode applies unless the tweakable exists and is non-zero.
		bool strictChecking = true;

		if (setting != null) 
		{
			strictChecking = (setting.Value == 0);
		}

		if (strictChecking) {
			// allows only alphanumeric for all
			return Regex.Replace (text, "[^a-zA-Z0-9 .]", "_");
		} else 
		{
			// lame manual filter - needed especially for 3DS
			return string.Join ("_", text.Split (new[] { '\\', '|', '/', '!', '?', '<', '>', '"', '\b', '\n', '\0', '\t', '#', '%', '&', '{', '}', '*', '$', '\'', ':', '@', '+', '=' }));
		}
	}


}
