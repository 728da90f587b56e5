/*
 * Keeps itself across scene loads, sets Localization.language from the system language and draws
 * that language name on screen.
 */
using UnityEngine;

public class DebugInfo : MonoBehaviour 
{
	void Start () 
	{
		DontDestroyOnLoad (gameObject);

        Localization.language = Application.systemLanguage.ToString();
	}
	
	void OnGUI () 
	{
        SystemLanguage language = Application.systemLanguage;

        GUILayout.Label(language.ToString());
	}
}
