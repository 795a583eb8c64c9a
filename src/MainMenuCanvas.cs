/*
 * Main menu behaviours: the version label is filled at Awake, and the welcome message greets the
 * Steam user by persona name, deactivating its own object when Steam is not initialized.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class InitGameVersionLabel : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<Text>().text = SharedData.gameVersion;
    }

    private void Update()
    {
    }
}

public class LaunchLastGameButton : MonoBehaviour
{
    private void Start()
    {
    }
}

public class WelcomeMesage : MonoBehaviour
{
	public Text mainMenuProfileMsg;

    private void Start()
    {
        if (mainMenuProfileMsg != null)
        {
			if (SteamWrapper.IsSteamInitialized)
			{
                mainMenuProfileMsg.text = string.Format(L.str("MainMenu_ProvisionalProfileName"), Steamworks.SteamFriends.GetPersonaName());
            }
			else
			{
				gameObject.SetActive(false);
			}
        }
    }
}
