/*
 * Sets up the framework on Awake with the server.php endpoint and the keychain and key constants,
 * then adopts the framework's base host path as MFRequest.BaseURL and registers it as a framework
 * site. Pausing the application destroys the framework.
 */
using UnityEngine;

public class MobaFrameWorkConnection : MonoBehaviour {

    void Awake()
    {
        init();
    }
	/// <summary>
	/// MFRequest.BaseURL also calls this to repeat the whole setup when no base URL has been
	/// obtained; a failed host path lookup only writes a log line.
	/// </summary>
	public void init ()
	{
		Obnedor.MobaFramework.Init();
		Obnedor.MobaFramework.Setup(MFRequest.ServerPhpURL + "/server.php"
		                         , MobaFrameWorkSettings.ReleaseKeychainServiceName
		                         , MobaFrameWorkSettings.KeychainGroup
		                         , MobaFrameWorkSettings.FrameworkKey);
        if (Obnedor.MobaFramework.SetupBaseHostpath() == true)
        {
            Obnedor.DeviceConsole.Log("BaseURL = " + Obnedor.MobaFramework.GetBaseHostpath());
            MFRequest.BaseURL = Obnedor.MobaFramework.GetBaseHostpath();
            
            // SSLを回避設定
            Obnedor.MobaFramework.AddFrameworkSite(MFRequest.BaseURL);
        }
        else
        {
            Obnedor.DeviceConsole.Log("BaseURL not get ");
        }
    }

	// Use this for initialization
	void Start () {

	}
	
	void OnGUI()
	{
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
        if (pauseStatus == true)
        {
            Obnedor.MobaFramework.Destroy();
        }
	}
}
