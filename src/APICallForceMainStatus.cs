/*
 * Calls the "main_status" API with an empty parameter string and sorts the outcome into a
 * ResponseType. It passes any returned data to the inherited ParseJSON as a simple dictionary,
 * then logs the result. Call is a coroutine, so responseType means something only after it has
 * finished.
 */
using System.Collections;

using Obnedor;

public class APICallForceMainStatus : APICallMainStatus
{
    public enum ResponseType
    {
        NoResponse,
        NoRegist,
        Registed,
        SystemNetworkError,
        NetworkError,
    }

    public APICallForceMainStatus.ResponseType responseType
    {
        get;
        private set;
    }

    private void Awake()
    {
    }

    public override IEnumerator Call()
    {
        MFRequest req = MFRequest.AttachRequest(base.gameObject);

        req.ignoreAutoReactionErrorType = MFRequestErrorType.ResourceVersion;

        string param = string.Empty;

        yield return StartCoroutine(req.StartRequest("main_status", param, MFRequest.ConnectionMode.Normal));

        // Transport-level flags are checked first and win over the rest, so an error of Http plus
        // ResourceVersion counts as a NetworkError. When none of the three branches match,
        // responseType keeps its earlier value, which is NoResponse on a new instance.
        if ((req.requestData.errorType & (MFRequestErrorType.Http | MFRequestErrorType.SunServer | MFRequestErrorType.InvalidJSON | MFRequestErrorType.NotConnect)) != MFRequestErrorType.None)
        {
            responseType = ResponseType.NetworkError;
        }
        else if (req.requestData.errorType == MFRequestErrorType.None || req.requestData.errorType == MFRequestErrorType.ResourceVersion)
        {
            if (req.requestData.data != null)
            {
                responseType = ResponseType.Registed;
            }
            else
            {
                responseType = ResponseType.NoRegist;
            }
        }
        else if ((req.requestData.errorType & (MFRequestErrorType.ResourceVersion | MFRequestErrorType.AppVersion | MFRequestErrorType.Maintenance)) != MFRequestErrorType.None)
        {
            responseType = ResponseType.SystemNetworkError;
        }

        // Data is parsed whenever it is present, whichever error branch ran above.
        if (req.requestData.data != null)
        {
            yield return StartCoroutine(ParseJSON(ObnedorTools.ToSimpleDictionary(req.requestData.data)));
        }
        UnityEngine.Debug.Log("[NetWork]Check User State : " + responseType.ToString());
    }
}
