/*
 * Drives one selectable area icon on an area-selection screen. OnIcon is called first to store the
 * lock state and message, and for a locked area it shows the Lock object and greys the image. When
 * the icon is pressed, OnMessage shows an information popup for a locked area. For an unlocked
 * area it hands the icon to the onPress callback. With the debug communication flag on, it first
 * requests stage info for the area, stores the reply in the data manager and only then invokes
 * onPress; a failed reply opens an error popup whose retry sends the request again.
 */
using System.Collections.Generic;

using UnityEngine;
using Obnedor;

public class AreaIconCotrol : MonoBehaviour
{
    /// <summary>
    /// 戻り値 true:抜ける false:継続
    /// </summary>
    public delegate bool InputCallback(AreaIconCotrol obj);
    /// <summary>
    /// Set by the owner before any press; OnMessage and the reply handler invoke it without a null
    /// check, and the returned bool is not read here.
    /// </summary>
    public InputCallback onPress = null;

    /// <summary>
    /// Area this icon stands for; SendGetStageInfo converts it to a one-based constellation index
    /// for the request.
    /// </summary>
    public SELECTED_AREA MyArea;

    [SerializeField]
    private GameObject Lock = null;
    [SerializeField]
    private UISprite AreaImage;

    [SerializeField]
    public BoxCollider collider;
    /// <summary>
    /// Tint applied to AreaImage when OnIcon marks the area locked.
    /// </summary>
    private Color COLOR_LOCK = new Color(0.5f, 0.5f, 0.5f);
    private Color COLOR_SELECTED = new Color(1f, 0.5f, 0.5f);

    private string Message = string.Empty;
    /// <summary>
    /// Starts false, so an icon that OnIcon never set up behaves as locked when pressed.
    /// </summary>
    private bool isUnlocked = false;

    // Use this for initialization
    void Start()
    {

    }
    public void OnIcon(bool on, string msg)
    {
        Message = msg;
        isUnlocked = on;
        // Only the locked case changes visuals; a call with true leaves Lock and the image colour
        // as they already are.
        if (isUnlocked == false)
        {
            Lock.SetActive(true);
            AreaImage.color = COLOR_LOCK;

        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnMessage()
    {
        if (isUnlocked == true)
        {
            // With communication on, onPress runs only after the server reply has been handled;
            // otherwise it runs at once.
            if (Renvotor.DebugTool.IS_COMMUNICATION) {
                SendGetStageInfo();
            } else {
                onPress(this);
            }
        }
        else
        {

            // Locked area: the popup body is localized, while the title is a fixed string.
            SimplePopup newpopup = PopupUtil.CreatePopup<SimplePopup>();
            newpopup.Title = "INFORMATION";
            newpopup.Body = Localization.Get("popup_non_select_area");
        }
    }

    private void SendGetStageInfo()
    {
        Indicator.Show();
        // The request value is the constellation index plus one, so index 0 is sent as area 1.
        int area = StageDataUtil.GetConstellationIndex(MyArea) + 1;
        var param = new List<Dictionary<string, object>> {
            new Dictionary<string, object> {
                { "type", "area" },
                { "value", area }
            }
        };
        CommunicationUtil.StageInfo((MFRequestData result) =>
        {
            try
            {
                // An ArgumentException raised while building or storing the reply is handled by
                // the catch below, so onPress is skipped here on that path.
                StageInfo stageInfo = new StageInfo(result);
                DataManager dataManager = UserDataUtil.GetDataManager();
                dataManager.UpdateStageInfo(stageInfo);
                onPress(this);
            }
            catch (System.ArgumentException)
            {
                // A response code of "2000" still lets onPress run, without storing stage info;
                // any other code shows the error popup, whose retry repeats the whole request.
                if (result.responseCode == "2000")
                {
                    onPress(this);
                }
                else
                {
                    PopupUtil.CommunicationError(result, true, () => {
                        SendGetStageInfo();
                    });
                }
            }
            // Reached after either branch, including when the error popup opens, so the indicator
            // is not left showing while the popup waits.
            Indicator.Stop();
        }, "get", param);
    }
}
