/*
 * Sends one framework request per component instance as a coroutine: StartRequest runs
 * SendRequestInternal, which checks reachability and the base URL, posts through a WWW built by
 * createWWW and lets ValidateJSON fill a fresh MFRequestData with reply fields and error flags.
 * StartRequest then retries by those flags, calls DefaultErrorReaction to raise OnError and raises
 * OnReactionByResponse unless the reply was invalid JSON. Update counts time while a request is
 * prepared or connecting and aborts it past the timeout. The base and long-polling URLs are static
 * and shared by every instance, and an empty base URL is fetched again lazily.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Obnedor;

/**
 * HTTP通信周りのクラス
 * HTTP通信用のWWW（URLみたいな奴）をラップして、再送処理など行う
 */
public class MFRequest : MonoBehaviour
{
    //ストアURL
    private const string DefaultiTunesURL = "itms-apps://itunes.apple.com/jp/app/taisen-shang-hai/id000000000?mt=8&uo=4";
    /// <summary>
    /// Besides serving as a timeout value, this is the number of seconds after which reading an
    /// empty BaseURL starts a new framework setup.
    /// </summary>
    public const float DefaultTimeOutSeconds = 10.0f; //デフォルトのタイムアウト
    
    //Response
    private const string ResponseNG = "ng";
    private const string ResponseOK = "ok";
    
    //MaintenanceMode

    private const string MaintenanceKey = "maintenance";
    /// <summary>
    /// Reply keys read by ValidateJSON; an app_version_result equal to ResponseNG becomes an
    /// AppVersion error in SendRequestInternal.
    /// </summary>
    private const string AppVersionResultKey = "app_version_result";
    private const string ResourceVersionResultKey = "app_resource_result";

    /// <summary>
    /// Top-level reply keys: a missing request or response key makes the reply invalid, while data
    /// may be absent.
    /// </summary>
    private const string ResponseKey = "response";
    private const string RequestKey = "request";
    private const string DataKey = "data";
    
    /// <summary>
    /// Counts retries after the first attempt, so a request makes at most six attempts; retryCount
    /// is shared by both retry branches of StartRequest.
    /// </summary>
    private const int MaxRetryCount = 5; //リトライの数
    private const float RetryWait = 0.5f; //リトライ間のディレイ
    private const float TimeOutNormal = 60.0f; //ノーマル通信のタイムアウト
    /// <summary>
    /// Both modes use 60 seconds, so the mode check in Update does not change the timeout.
    /// </summary>
    private const float TimeOutLongPoll = 60.0f; //ロングポールのタイムアウト

    /// <summary>
    /// Prefixes of the version and platform query parameters that createCommonParm appends to every
    /// URI.
    /// </summary>
    const string app_ver_parm = "&current_appversion=";
    const string res_ver_parm = "&current_resource_version=";
    const string platform_parm = "&platform_id=";
	
	/// <summary>
	/// Receives the whole parsed reply dictionary from ValidateJSON before the reply is judged
	/// valid or invalid.
	/// </summary>
	public delegate void OnRequestHook(Dictionary<string, object> json);
	
	/// <summary>
	/// Flags masked out of errorType only when DefaultErrorReaction decides whether to raise
	/// OnError; they stay set in requestData.
	/// </summary>
	public MFRequestErrorType ignoreAutoReactionErrorType;
	
	//通信状態
	public enum State{
		Non,			//未実行
		Prepared,	//実行準備中
		Connecting,	//通信中
		Recived,		//受信完了（通常は使いません）
		Aborted,	//中断中
		Error		//エラー
	}

    //通信モード
    public enum ConnectionMode
    {
        Normal,
        LongPolling,
    }

	/// <summary>
	/// When false, StartRequest makes exactly one attempt whatever the error.
	/// </summary>
	public bool isAutoRetry = true;
	
	//リクエスト時のフックを行いたいロジックがあったらここに登録する
	public static event OnRequestHook onRequestHook = null;

    //リクエストのエラーイベント（レスポンスのエラーは"OnReactionByResponse"で受け取ってください
    public static event Action<MFRequest> OnError = null;
    //レスポンスに対するイベント
    public static event Action<MFRequest> OnReactionByResponse = null;

    /// <summary>
    /// Set once Init has registered both URLs; after that Init does nothing.
    /// </summary>
    static bool isNetworkInitialized = false;

    static string _BaseURL = string.Empty;
    /// <summary>
    /// Seconds added by the Update of every active MFRequest since the last re-setup; because it is
    /// static, several instances advance it together.
    /// </summary>
    static float _BaseURLGetInterval = 0.0f;

    /// <summary>
    /// Cached long-polling URL, built from BaseURL on the first read while connected.
    /// </summary>
    static string _LongPollingBaseURL = null;

    /// <summary>
    /// Request codes whose URL and response text are not logged.
    /// </summary>
    public static List<string> debugLogSkipCode = new List<string>();

    public static bool isConnected
    {
        get
        {
            // Reading BaseURL here can itself start a new framework setup while the URL is still
            // empty.
            if (string.IsNullOrEmpty(BaseURL))
            {
                return false;
            }
            return true;
        }
        private set
        {
        }
    }

    /// <summary>
    /// ベースURLです
    /// プロパティが取得された時、URLがまだ取得されていなかったら取得を始める
    /// </summary>
    public static string BaseURL
    {
        get
        {
            Debug.Log(string.Format("-SH-:get BaseURL (now {0} )", _BaseURL));

            // Re-runs setup only when no URL is known and more than DefaultTimeOutSeconds have
            // passed; example: with the interval at 10.5 s a read resets it to 0, runs
            // MobaFrameWorkConnection.init and Init, and the next re-setup waits until the
            // interval exceeds 10 s again.
            if (string.IsNullOrEmpty(_BaseURL) && _BaseURLGetInterval > DefaultTimeOutSeconds)
            {
                _BaseURLGetInterval = 0;
                Debug.Log("-SH-:get BaseURL init +++++++++++++++++++");

                // Requires CommonManager to provide the MobaFrameWorkConnection; its init assigns
                // _BaseURL through the setter below when the framework returns a host path.
                MobaFrameWorkConnection connection = CommonManager.GetInstance().GetOptionManager <MobaFrameWorkConnection>();
                connection.init();

                Init();
            }
			
            return _BaseURL;
        }
        set
        {
            Debug.Log("set BaseURL " + value + " ------------------------------------");
			
            // Null or empty values are ignored, so once set the URL can only be replaced by
            // another non-empty one.
            if (!string.IsNullOrEmpty(value))
            {
                _BaseURL = value;
            }
        }
    }
    public static string ServerPhpURL
    {
        get
        {
            // Fixed endpoint root returned on every read; the setter discards any value.
            string retString = "http://api.example/nsh";
			Debug.Log(string.Format("get ServerPhpURL {0}", retString));
			return retString;
        }
        set
        {

        }
    }

    /// <summary>
    /// ロングポーリングのベースURLです
    /// プロパティが取得されない限り作られない
    /// </summary>
    public static string LongPollingBaseURL
    {
        get
        {
            // An empty result is never effectively cached, because the next read sees
            // IsNullOrEmpty again and rebuilds.
            if (string.IsNullOrEmpty(_LongPollingBaseURL))
            {
                string URL = string.Empty;
                // 未接続の場合
                if (MFRequest.isConnected == false)
                {
                    URL = string.Empty;
                }
                else
                {
                     //URLからportの80とcookie:nsh_stage=blue を抜いて、8080を足す
                     string[] URLSplit = MFRequest.BaseURL.Substring("http://".Length).Split('/');
                     URL = "http://" + URLSplit[0] + ":8080";
                     for (int i=1;i<URLSplit.Length;i++)
                     {
                         URL = URL + "/" + URLSplit[i];
                     }
                }
                _LongPollingBaseURL = URL;
            }

            return _LongPollingBaseURL;
        }
    }

    private static void Init()
    {
        // Needs the framework to return a host path and BaseURL to be non-empty; if either fails,
        // a later Awake or BaseURL re-setup tries again.
        if (isNetworkInitialized == false && Obnedor.MobaFramework.SetupBaseHostpath() == true && isConnected == true)
        {
            // SSLを回避設定
            Obnedor.MobaFramework.AddFrameworkSite(MFRequest.BaseURL);
            // Reading LongPollingBaseURL here builds and caches it from the current BaseURL.
            Obnedor.MobaFramework.AddFrameworkSite(MFRequest.LongPollingBaseURL);

            isNetworkInitialized = true;
        }
    }

    //通信に使うWWWです。プロパティになってるのは、Abortを外部から簡単に行えるように。
    public WWW www { get; private set; }
    //リクエストデータです
    public MFRequestData requestData { get; private set; }
    //通信状態です
    public State state { get; private set; }
    //どれだけの時間が経っているか
    public float connectionTime { get; private set; }
    //リトライカウントです
    public int retryCount { get; private set; }
    /// <summary>
    /// Set by StartRequest and read by Update to pick the timeout.
    /// </summary>
    public ConnectionMode connectionMode { get; private set; }

	void Awake()
	{
        // Each new instance tries the one-time static URL registration.
        Init();
		state = State.Non;

	}

	void Update()
	{
        // Advances the shared re-setup interval even when this instance is idle.
        _BaseURLGetInterval += Time.deltaTime;

		if(state == State.Connecting || state == State.Prepared)
		{
			// connectionTime is reset only when ChangeState enters Prepared, so it measures one
			// attempt, not the whole retry sequence.
			connectionTime += Time.deltaTime;

            float timeOutTime;
            if (connectionMode == ConnectionMode.Normal)
            {
                timeOutTime = TimeOutNormal;
            }
            else if (connectionMode == ConnectionMode.LongPolling)
            {
                timeOutTime = TimeOutLongPoll;
            }
            else
            {
                timeOutTime = TimeOutNormal;
            }

            //タイムアウトチェック
			if(connectionTime > timeOutTime)
			{
                Debug.Log(string.Format("-SH-:TimeOut Request{0}", requestData.requestCode));

				// AbortRequest does nothing if the WWW already finished, but Http is added either
				// way, so a timeout takes the Http retry branch and can raise OnError.
				AbortRequest();
				AddErrorType(MFRequestErrorType.Http);
			}
		}
	}

	//実行開始
	public IEnumerator StartRequest(string request_code, string request_parm, ConnectionMode mode)
    {
        Debug.Log("-SH-:MFRequest StartRequest");

		//リトライカウンタを0にする
		connectionMode = mode;
		// Reset for each StartRequest so retries from an earlier call on this instance do not
		// count.
		retryCount = 0;
		
        // Each attempt replaces requestData, so the checks below see only the flags of the latest
        // attempt.
        yield return StartCoroutine(SendRequestInternal(request_code, request_parm, mode));
        Debug.Log("-SH-:MFRequest SendRequestInternal out");

		// Retries start when errorType holds one of these flags, so a timeout (Abort|Http) and an
		// invalid reply (SunServer|InvalidJSON) are retried too.
		if((requestData.errorType & (MFRequestErrorType.SunServer | MFRequestErrorType.Http | MFRequestErrorType.NotConnect)) != 0)
		{
            Debug.Log("-SH-:MFRequest autoRetry");

			while(isAutoRetry)
			{
				//リトライの条件（コモンエラー（雛形が提供する一般的なエラー）、TimeOut、通信回線切れ）
				if((requestData.errorType & MFRequestErrorType.SunServer) != 0)
                {
                    //サーバから帰ってこない系のエラーは別のリトライを行う
                    // A reply without a response code counts as an empty code.
                    MFResponseCode responseCode = requestData.responseCode ?? new MFResponseCode(null);
                    // Codes starting with 5 stop retrying at once; other codes, including a
                    // missing one, retry until retryCount reaches MaxRetryCount, since isWait is
                    // always false; example: after five SunServer retries retryCount is 5 and the
                    // loop breaks.
                    if (responseCode.canResend && (retryCount < MaxRetryCount || responseCode.isWait))
                    {
                        yield return new WaitForSeconds(RetryWait);
                        retryCount++;

                        yield return StartCoroutine(SendRequestInternal(request_code, request_parm, mode));
                        Debug.Log("-SH-:MFRequest SendRequestInternal out");

                        continue;
                    }
                    else
                    {
                        Debug.Log("-SH-:MFRequest autoRetry out 1");
                        break;
                    }

				}
				else if((requestData.errorType & (MFRequestErrorType.Http | MFRequestErrorType.NotConnect)) != 0)
				{
					// A NotConnect caused by a missing base URL has already set retryCount to
					// MaxRetryCount, so this check ends the loop; an unreachable network is still
					// retried.
					if(retryCount < MaxRetryCount)
					{
						//エラーリトライ待ち時間用のディレイ
						yield return new WaitForSeconds(RetryWait);
						retryCount++;
						yield return StartCoroutine(SendRequestInternal(request_code, request_parm, mode));
                        Debug.Log("-SH-:MFRequest SendRequestInternal out");
                    }
					else
					{

                        Debug.Log("-SH-:MFRequest autoRetry out 2");
                       break;
					}
				}
				else
				{

                    // Reached when the latest retry succeeded or failed only with flags outside
                    // the retry set, such as Maintenance or AppVersion.
                    Debug.Log("-SH-:MFRequest autoRetry out 3");
                    break;
				}
			}
		}

        //エラーの場合の自動イベントを処理

        Debug.Log("-SH-:MFRequest DefaultErrorReaction ...");
		// Runs after every StartRequest, success or not; it raises OnError only for the flags it
		// checks.
		DefaultErrorReaction();

        //レスポンスに対するイベントを処理
        if ((requestData.errorType & MFRequestErrorType.InvalidJSON) != MFRequestErrorType.InvalidJSON)
        {
            Debug.Log("-SH-:MFRequest OnReactionByResponse ...");
            // Also fires for failed requests without InvalidJSON, including a non-success response
            // code that sets no flag, so listeners must inspect requestData themselves.
            if (OnReactionByResponse != null)
                OnReactionByResponse(this);
        }

    }

    /// <summary>
    /// リクエストのデフォルトエラー処理を行います
    /// 実行すると、OnErrorイベントが呼ばれますので、ユーザーはonErrorイベントから続きを実行します
    /// 発生後の処理を行いたい場合は、ignoreAutoReactionErrorTypeを使ってフラグを立ててください（例：StartCoroutine(request.StartRequest(...)); request.ignoreAutoReactionErrorType |= MFRequestErrorType.ResourceVersion;）
    /// </summary>
    void DefaultErrorReaction()
	{
		// Example: errorType Http|Abort with Http ignored leaves only Abort, which matches no
		// branch, so OnError is not raised.
		MFRequestErrorType type = (MFRequestErrorType)((int)requestData.errorType & ~(int)ignoreAutoReactionErrorType);
		
		// Every branch raises OnError the same way, so OnError fires at most once when any of
		// these seven flags remains; Abort alone or no flag raises nothing.
		if((type & MFRequestErrorType.Maintenance) != 0)
		{
			if(OnError != null) OnError(this);
		}
		else if((type & MFRequestErrorType.AppVersion) != 0)
		{
			if(OnError != null) OnError(this);
		}
		else if((type & MFRequestErrorType.ResourceVersion) != 0)
		{
            if (OnError != null) OnError(this);
        }
		else if((type & MFRequestErrorType.Http) != 0)
		{
            if (OnError != null) OnError(this);
        }
		else if((type & MFRequestErrorType.SunServer) != 0)
		{
            if (OnError != null) OnError(this);
        }
		else if((type & MFRequestErrorType.NotConnect) != 0)
		{
            if (OnError != null) OnError(this);
        }
		else if((type & MFRequestErrorType.InvalidJSON) != 0)
		{
            if (OnError != null) OnError(this);
        }
	}

	//自分で作るな
	IEnumerator SendRequestInternal(string request_code, string request_parm, ConnectionMode mode)
	{
		//最初に情報を初期化する
		requestData = new MFRequestData();
		//Stateの最初を代入
		ChangeState(State.Prepared);
        Debug.Log("-SH-:SendRequestInternal");
		// An unreachable network fails at once with NotConnect and creates no WWW; StartRequest
		// may still retry it.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			AddErrorType(MFRequestErrorType.NotConnect);
			ChangeState(State.Error);
            Debug.Log("-SH-:Network Not Connected");
            yield break;
		}
		
		//URLが作られてなかったらエラーにする
		if(MFRequest.isConnected == false)
		{
			AddErrorType(MFRequestErrorType.NotConnect);
			ChangeState(State.Error);
			Debug.Log ("-SH-:Network can not Connect");
            retryCount = MFRequest.MaxRetryCount; //リトライしない
			yield break;
		}
			
		// ここでコネクションするため注意
        Debug.Log("-SH-:SendRequestInternal createWWW");
		// Creating the WWW starts the POST immediately; keeping it in www lets AbortRequest and
		// the timeout dispose it.
		www = createWWW(request_code, request_parm, mode);

        if (debugLogSkipCode.Contains(request_code) == false)
        {
            Debug.Log("-SH-:Request : " + www.url);
        }
		
		// From here Update measures the attempt against the timeout.
		ChangeState(State.Connecting);
		
		yield return www;

        Debug.Log("-SH-:SendRequestInternal createWWW out");
        //リクエスト中に中断を行っていたら終了
        if (state == State.Aborted)
            yield break;
		
		//形式的にWWWのerrorを参照する
		if(string.IsNullOrEmpty(www.error) == false)
		{
			// Transport errors and empty bodies both count as Http, so StartRequest retries them.
			AddErrorType(MFRequestErrorType.Http);
			requestData.errorMessage = www.error;
			ChangeState(State.Error);
            Debug.Log("-SH-:url : " + www.url + "error : " + www.error);
            yield break;
		}
		//何も返ってこなかったらエラー
		if(string.IsNullOrEmpty(www.text) == true)
		{
			AddErrorType(MFRequestErrorType.Http);
			requestData.errorMessage = "empty response";
			ChangeState(State.Error);
            Debug.Log("-SH-:url : " + www.url + "error:empty response");
            yield break;
		}
		
        if (debugLogSkipCode.Contains(request_code) == false)
        {
            Debug.Log("-SH-:Response[" + request_code + "]: " + www.text);
        }
		
		Debug.Log ("-SH-:validate JSON");

		//Jsonが正しく取得できてたらエラー判定
		if(ValidateJSON(www.text) == true)
		{
			//メンテナンスモードならエラー
			if(requestData.maintenanceMode != 0)
			{
				// Maintenance is checked first, so a maintenance reply never reports an app
				// version or response code failure.
				AddErrorType(MFRequestErrorType.Maintenance);
				requestData.errorMessage = requestData.maintenanceMessage;
				ChangeState(State.Error);
                Debug.Log("-SH-:requestData.maintenanceMode");

                yield break;
			}
			
			if(requestData.appVersionResult == ResponseNG)
			{
					// Appends to any server message that ValidateJSON already stored.
					AddErrorType(MFRequestErrorType.AppVersion);
				requestData.errorMessage += "AppVersionError";
				ChangeState(State.Error);
                Debug.Log("-SH-:requestData.appVersionResult == ResponseNG");

                yield break;
			}
			//responcecodeが失敗してたらエラー
			if(requestData.responseCode.isSuccess == false)
			{
				// A failing response code adds no error flag: the attempt ends in Error but is not
				// retried and raises no OnError. String data replaces the message; otherwise the
				// code text is used only when the server sent no message.
				if(requestData.data as string != null)
				{
					requestData.errorMessage = string.Format("{0}:{1}", requestData.responseCode, (requestData.data as string));
				}
				else if(string.IsNullOrEmpty(requestData.errorMessage ))
				{
					requestData.errorMessage = (string)requestData.responseCode;
				}
				ChangeState(State.Error);
                Debug.Log("-SH-:!requestData.responseCode.isSuccess");
                yield break;
			}

			if(requestData.errorType == MFRequestErrorType.Non)
			{
				ChangeState(State.Recived);
                Debug.Log("-SH-:requestData.errorType == MFRequestErrorType.Non");
            }
		}else{
			// SunServer makes these replies retriable through the canResend branch, which uses the
			// response code of the failed reply if it had one.
			AddErrorType(MFRequestErrorType.SunServer);
			ChangeState(State.Error);
            Debug.Log("-SH-:Invalid JSON");
        }
    }

    //中断
    public bool AbortRequest()
    {
        //もうリクエストが終わってたら無視する
        if (www != null && www.isDone == true)
            return false;

        // Also aborts when no WWW exists yet, as in Prepared; requestData must already exist
        // because AddErrorType writes to it.
        ChangeState(State.Aborted);
        if (www != null)
        {
            // Clearing www means a second AbortRequest passes the isDone check and adds Abort
            // again.
            www.Dispose();
            www = null;
        }
        AddErrorType(MFRequestErrorType.Abort);

        return true;
    }

    //JSONにパースしてエラーがないかチェックする
    bool ValidateJSON(string json_text)
    {
        bool no_error = true;

        Dictionary<string,object> json = null;

        try
        {
            // A JSON array or scalar yields null here rather than an exception.
            json = (MiniJSON.Json.Deserialize(json_text) as Dictionary<string,object>);
        }
        catch (System.Exception)
        {
            //JSONに正しく解釈できなかった
            requestData.errorMessage = "Invlid JSON : Parse Failed";
            AddErrorType(MFRequestErrorType.InvalidJSON);
            // A parse exception returns before any reply field is stored; SendRequestInternal then
            // adds SunServer.
            return false;
        }

		if(json == null)
		{
			Debug.Log("-SH-:json == null");
			// A non-object reply gets both flags here, before any reply field is read.
			AddErrorType(MFRequestErrorType.SunServer);
			AddErrorType(MFRequestErrorType.InvalidJSON);
			return false;
		}

		if(json.ContainsKey(AppVersionResultKey)== true)
        {
            requestData.appVersionResult = json[AppVersionResultKey] as string;
        }
		if(json.ContainsKey(ResourceVersionResultKey)== true)
        {
            requestData.resourceVersionResult = json[ResourceVersionResultKey] as string;
        }

        //REQUEST：リクエストに対するレスポンスが存在しなければ失敗
        if (json.ContainsKey(RequestKey))
        {
            requestData.requestCode = json[RequestKey] as string;
        }
        else
        {
            // A missing request or response key fails validation, unless code 5103 or a
            // maintenance block with a non-zero mode sets no_error back to true further down.
            no_error = false;
        }

        //RESPONSE：レスポンスが存在するかをあめ表す
        if (json.ContainsKey(ResponseKey))
        {
            // The as cast stores a null code when response is not a string; isSuccess is then
            // false and canResend true.
            requestData.responseCode = new MFResponseCode(json[ResponseKey] as string);
        }
        else
        {
            no_error = false;
        }

        //データは無くても構わない（気をつけろ）

        if (json.ContainsKey(DataKey))
        {
            // Stored as the parsed object of whatever type; SendRequestInternal uses it only when
            // it is a string.
            requestData.data = json[DataKey];
        }

		//受取エラー
		if(json.ContainsKey("message") == true)
		{
			// This server message may later be appended to or replaced in SendRequestInternal.
			requestData.errorMessage = json["message"] as string;
            Debug.Log("-SH-:get message " + requestData.errorMessage);
		}else{
            Debug.Log("-SH-:not get message");
		}

        // ストア移動必要　
        if(requestData.responseCode == "5000" || requestData.responseCode == "5001" ||
            requestData.responseCode == "5102" || requestData.responseCode == "5103" ||
            requestData.responseCode == "5104" || requestData.responseCode == "4110" ||
            requestData.responseCode == "4111" || requestData.responseCode == "4114"){
            // These codes only set needStopApp for callers; the flag itself changes no control
            // flow here.
            requestData.needStopApp = true;
        }

        // 2014.11.05 
        // ストア移動必要 5103で返る だがメンテ
        if(requestData.responseCode == "5103"){
            // Code 5103 is forced into maintenance with an empty message, so SendRequestInternal
            // reports Maintenance instead of a response code failure; a maintenance block below
            // can still change the mode.
            requestData.maintenanceMode = 1;
            requestData.maintenanceMessage = string.Empty;
            no_error = true;
        }

        //メンテナンス：メンテナンスが存在してたらエラー（ユーザー側でエラー）（あとで処理する）
        if (json.ContainsKey((MaintenanceKey)))
        {
            // Mode goes through the ToInt extension; a block without mode keeps any value set by
            // the 5103 case.
            Dictionary<string,object> maintenance = json[MaintenanceKey] as Dictionary<string,object>;
            if(maintenance.ContainsKey("mode"))
			{
                requestData.maintenanceMode = maintenance["mode"].ToInt();
			}
			
			if(maintenance.ContainsKey("message"))
			{
                requestData.maintenanceMessage = maintenance["message"].ToString();
			}
            // A maintenance block with a non-zero mode makes the reply valid, even without request
            // or response keys.
            if(requestData.maintenanceMode != 0)
            {
                no_error = true;
            }
        }

        //リクエストフック
        if (onRequestHook != null)
        {
            // The hook runs for every reply that parsed to an object, before the final validity
            // flag is applied.
            onRequestHook(json);
        }

        if (no_error == false)
        {
            // Overwrites any server message with a fixed text.
            requestData.errorMessage = "Invlid JSON";
            AddErrorType(MFRequestErrorType.InvalidJSON);
        }

        return no_error;
    }

    //状態の変更
    void ChangeState(State next_state)
    {
        // Repeating the current state is a no-op, so connectionTime resets only on a real
        // transition into Prepared.
        if (next_state == state)
            return;

        state = next_state;

        //Preparedに移行ならカウント開始
        if (state == State.Prepared)
        {
            //経過時間を初期化する
            connectionTime = 0.0f;
        }
    }

	public static MFRequest AttachRequest(GameObject go)
	{
		// The new component's Awake runs Init and sets state Non; the caller then runs
		// StartRequest on it as a coroutine.
		return go.AddComponent<MFRequest>();
	}
	
	
	void AddErrorType(MFRequestErrorType type)
	{
		// Flags accumulate within one attempt; each attempt starts from a fresh MFRequestData.
		requestData.errorType |= type;
		
		
	}

    public static WWW createWWW(string request_code, string parmString, ConnectionMode mode = ConnectionMode.Normal)
    {
        // The framework headers arrive as a JSON object and are handed to WWW as a Hashtable; when
        // MakeHeaders returns null, h stays null and no custom headers are sent.
        string headers = MobaFramework.MakeHeaders();
        WWW www = null;
		Hashtable h = null;
		if (headers != null)
		{
			Debug.Log ("-SH-:MakeHeader");
			Dictionary<string, object> dic = MiniJSON.Json.Deserialize(headers) as Dictionary<string, object>;
			 h =new Hashtable(dic);
		}
		
        // Example: request_code login and parmString &id=3 give the body f=login&id=3, encoded as
        // UTF-8.
        string request_form = string.Format("f={0}{1}", request_code, parmString);
        byte[] request_byte = System.Text.Encoding.UTF8.GetBytes(request_form);
        Debug.Log("-SH-:[post data] " + parmString);

        // The parameters travel only in the POST body; the URI keeps f and the common version and
        // platform parameters.
        parmString = string.Empty; //PHPのリクエスト文字列を全て排除

		// Passing a body makes WWW send a POST.
		www = new WWW(createURI(request_code, parmString, mode), request_byte, h );
		
        return www;
    }
	
	public static string createURI(string request_code, string parmString, ConnectionMode mode = ConnectionMode.Normal)
	{
        //PHPの全撤廃
        if (mode == ConnectionMode.Normal)
        {
            // Example tail:
            // "&current_appversion=<AppVersion>&current_resource_version=<ResourceVersion>&platform_id=<PlatformID>".
            return string.Format("{0}/index.php?f={1}{2}{3}", BaseURL, request_code, parmString, createCommonParm());
        }
        else
        {
            // Long polling uses the port-8080 URL derived from BaseURL; Normal mode uses BaseURL
            // itself.
            return string.Format("{0}/index.php?f={1}{2}{3}", LongPollingBaseURL, request_code, parmString, createCommonParm());
        }
	}
	
    /// <summary>
    /// Same as the other overload, with opensocial_viewer_id added after f.
    /// </summary>
    public static string createURI(string request_code, string opensocial_id, string parmString, ConnectionMode mode = ConnectionMode.Normal)
	{
        if (mode == ConnectionMode.Normal)
        {
            return string.Format("{0}/index.php?f={1}&opensocial_viewer_id={2}{3}{4}", BaseURL, request_code, opensocial_id, parmString, createCommonParm());
        }
        else
        {
            return string.Format("{0}/index.php?f={1}&opensocial_viewer_id={2}{3}{4}", LongPollingBaseURL, request_code, opensocial_id, parmString, createCommonParm());
        }
	}
	
    private static string createCommonParm ()
    {
        // Values are read at each call, so every URI carries the current app and resource
        // versions.
        return app_ver_parm + Obnedor.ApplicationInfo.AppVersion +
            res_ver_parm + Obnedor.ApplicationInfo.ResourceVersion +
            platform_parm + Obnedor.ApplicationInfo.PlatformID;
    }
}

namespace Obnedor 
{
	//フレームワークからのリクエストが持っているデータをラッピングしたクラス
	//レスポンスにしているコードや、リクエストでフレームワークが作成したデータを格納したりします。
	public class MFRequestData
	{
		/// <summary>
		/// Non-zero means maintenance; set from the reply's maintenance block or by code 5103.
		/// </summary>
		public int maintenanceMode;
		public string maintenanceMessage;

		public string appVersionResult;
		public string resourceVersionResult;

		/// <summary>
		/// Null when the reply had no response key or could not be parsed.
		/// </summary>
		public MFResponseCode responseCode;
		public string requestCode;
		
		public object data;
		
		/// <summary>
		/// Reset with each attempt; Non after a reply that passed every check.
		/// </summary>
		public MFRequestErrorType errorType; //ライブラリ内部でエラーが発生した時のタイプ
		public string errorMessage; //エラーメッセージ（表示はしていないので、ログ用かな）
        public bool needStopApp; //サーバが再通信を要求しているか（ストアに飛べ）
		
	}
	
	/// <summary>
	/// Wraps the response code string; its first character classifies the outcome.
	/// </summary>
	public class MFResponseCode
	{
		private string code;
		
		public MFResponseCode(string c)
		{
			code = c;
		}
		
		public string Code{get{return code;}}
		/// <summary>
		/// Only a code beginning with 5 forbids resending; a null or empty code allows it.
		/// </summary>
		public bool canResend{get{if(string.IsNullOrEmpty(code) == false)
										{
 											if(code[0] == '5' )
												{
													return false;
												}
											return true;
										}
 									return true;
									}}
		/// <summary>
		/// Always false, so it never lifts the retry limit in StartRequest.
		/// </summary>
		public bool isWait{get{return false;}}
		/// <summary>
		/// Success means the code begins with 2; a null or empty code is a failure.
		/// </summary>
		public bool isSuccess{get{if(string.IsNullOrEmpty(code) == false &&
                                        code[0] == '2')
        { return true; }
    else
        {return false;}
                }
}
		/// <summary>
		/// First character of the code, or a space when there is none.
		/// </summary>
		public char matter{get{if(string.IsNullOrEmpty(code) == false){return code[0];}else {return ' ' ;}}}
		/// <summary>
		/// Everything after the first two characters; example: 4110 gives 10.
		/// </summary>
		public string reason{get{if(string.IsNullOrEmpty(code) == false){return code.Substring(2);}else{return string.Empty;}}}
		
		/// <summary>
		/// Equal to another MFResponseCode or to a string holding the same code text.
		/// </summary>
		public override bool Equals (object obj)
		{
			
			if(obj is MFResponseCode)
			{
				return ((MFResponseCode) obj).code == code;
			}
			
			if(obj is string)
			{
				return (obj as string) == code;
			}
			
			return false;
		}
		
		public override int	GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Compares code text; both operands must be non-null because each is dereferenced.
		/// </summary>
		public static bool operator ==(MFResponseCode rc1, MFResponseCode rc2)
		{
			return rc1.code == rc2.code;
		}
		
		public static bool operator !=(MFResponseCode rc1, MFResponseCode rc2)
		{
			return rc1.code != rc2.code;
		}

		/// <summary>
		/// A null wrapper equals only a null string, so comparing a missing response code with 5000
		/// gives false.
		/// </summary>
		public static bool operator ==(MFResponseCode rc, string str)
		{
			if((object)rc == null) return str == null;
			return rc.code == str;
		}

		public static bool operator !=(MFResponseCode rc, string str)
		{
			if((object)rc == null) return str != null;
			return rc.code != str;
		}

		/// <summary>
		/// Returns the raw code, which may be null.
		/// </summary>
		public static explicit operator string(MFResponseCode rc)
		{
			return rc.code;
		}
	}
}
