/*
 * Queues HTTP requests to the game server and sends them one at a time from a singleton that
 * persists across scenes. Send only enqueues an item. Update starts SendRequest for the next item
 * whenever isBusy is clear, and isBusy stays set until the response succeeds or an error path in
 * ShowError clears it. Each reply is parsed as JSON into the request's response type and checked
 * for a non-zero errorCode. It then goes either to the typed callback and onSuccess, or through
 * ShowError to retry, relogin or cancel. SendNoResponse bypasses the queue and only logs the
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameMessages;
using LightNet;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using UnityEngine.SceneManagement;
using SimpleJson;

public class GameHttpManager : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to wake; Awake makes any later instance destroy its own
    /// GameObject.
    /// </summary>
    public static GameHttpManager Inst;
    public string m_ReloginScene;
    public UIWait m_Waiting;
    /// <summary>
    /// Single-slot argument array for DynamicInvoke, refilled for each response; sharing it works
    /// because the queue handles one SendRequest at a time.
    /// </summary>
    private object[] args = new object[1];

    /// <summary>
    /// Item currently being sent; OnRetry resends this exact object, so it must stay set until the
    /// next dequeue.
    /// </summary>
    private RequestItem curRequest;
    private Queue<RequestItem> reqQueue = new Queue<RequestItem>();
    /// <summary>
    /// Gate checked by Update: set when an item is dequeued, cleared on success, on relogin, when
    /// an error dialog is cancelled or when a tip is shown instead of a dialog.
    /// </summary>
    private bool isBusy = false;

    private string url;

    /// <summary>
    /// Queued send. url is captured when Send is called, so a later change to URL does not redirect
    /// items already queued. onResponse is stored untyped and invoked through
    /// Delegate.DynamicInvoke; typeResponse tells ParseJson which class to build.
    /// </summary>
    class RequestItem : HttpAsyncCallback {
        public string url;
        public object request;
        public object onResponse;
        public Type typeResponse;
    }

    void Awake () {
        if (Inst != null) {
            Destroy(gameObject);
            return;
        }
        Inst = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Compares the stored server and virtual device ID with the current ones and clears saved
    /// history accounts if either changed, then stores the current pair. A missing PlayerPrefs key
    /// reads as an empty string and never triggers a clear. Example: stored server A, new URL B, so
    /// history is cleared and B is saved.
    /// </summary>
    private void ValidateHistoryAccounts() {
        string lastServerURL = PlayerPrefs.GetString("LastHttpServer");
        string lastDeviceID = PlayerPrefs.GetString("LastVirtualDeviceID");
        if ((!string.IsNullOrEmpty(lastServerURL) && lastServerURL != url) ||
            (!string.IsNullOrEmpty(lastDeviceID) && lastDeviceID != VirtualUniqueDeviceID.current)) {
            LocalPlayerDatabase.ClearHistoryAccounts();
        }
        PlayerPrefs.SetString("LastHttpServer", url);
        PlayerPrefs.SetString("LastVirtualDeviceID", VirtualUniqueDeviceID.current);
    }

	// Update is called once per frame
	void Update () {
        // Starts at most one request per frame and only after the previous one has finished, so
        // queued requests go out strictly in enqueue order.
        if (reqQueue.Count > 0 && !isBusy) {
            isBusy = true;
            curRequest = reqQueue.Dequeue();
            StartCoroutine(SendRequest(curRequest));
        }
	}

    public string URL {
        get { return url; }
        set {
            url = value;
            // Setting the URL also checks saved account history against the new server.
            ValidateHistoryAccounts();
        }
    }

    /// <summary>
    /// Nothing is sent here: Update picks the item up on a later frame, so callers can still attach
    /// or chain onSuccess and onFailure on the returned handle. R is inferred from the request's
    /// HttpRequestBase&lt;R&gt; type and becomes the parse target.
    /// </summary>
    public HttpAsyncCallback Send<R>(HttpRequestBase<R> request, Delegates.ObjectCallback<R> onResponse,
                                     Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null) where R : HttpResponseBase, new() {
        RequestItem item = new RequestItem();
        item.url = URL;
        item.request = request;
        item.onResponse = onResponse;
        item.typeResponse = typeof(R);
        item.onSuccess = onSuccess;
        item.onFailure = onFailure;
        reqQueue.Enqueue(item);
        return item;
    }

    IEnumerator SendRequest(RequestItem item) {
        // The wait overlay appears only when the caller supplied at least one callback.
        bool showWaiting = item.onResponse != null || item.onSuccess != null || item.onFailure != null;
        if(showWaiting)
            UIWait.Show(m_Waiting);
        // Packs the request into a form body and posts it to the URL captured at enqueue time.
        WWWForm sendForm = LightMessageEncoder.PackMessageWWWForm(item.request);
        var request = UnityWebRequest.Post(item.url, sendForm);
        yield return request.Send();
        if(showWaiting)
            UIWait.Hide();
        // Transport failures offer both retry and relogin; null is passed as the cancel callback,
        // so onFailure does not run for this kind of error.
        if (request.isError) {
            ShowError(string.Format(Localization.MsgBoxHttpError, request.error), true, true, null);
            Debug.LogWarning(string.Format("{0}:{1}", item.request.GetType().Name, request.error));
        } else {
            bool canReLogin = false;
            string text = request.downloadHandler.text;
            // ParseJson yields null for text it cannot map; GetErrorMessage then reads errorCode
            // from the raw JSON and decides whether relogin is offered.
            HttpResponseBase response = ParseJson(text, item.typeResponse);
            string error = GetErrorMessage(response, text, item.request, ref canReLogin);
            if (error == null) {
                try {
                    // A response callback that throws is only logged; onSuccess still runs and the
                    // queue still advances.
                    Delegate cb = item.onResponse as Delegate;
                    if (cb != null) {
                        args[0] = response;
                        cb.DynamicInvoke(args);
                    }
                } catch (Exception e) {
                    Debug.LogWarning(e.Message);
                }
                if (item.onSuccess != null)
                    item.onSuccess();
                isBusy = false;
            } else {
                // Server errors are shown without retry; onFailure runs when the player cancels
                // the dialog, or right away when a tip is shown instead.
                ShowError(error, canReLogin, false, item.onFailure);
            }
        }
    }

    /// <summary>
    /// Fire-and-forget send that skips the queue, wait overlay and error dialogs; it can run
    /// alongside a queued request.
    /// </summary>
    public void SendNoResponse<R>(HttpRequestBase<R> request) where R : HttpResponseBase, new() {
        RequestItem item = new RequestItem();
        item.request = request;
        item.url = URL;
        StartCoroutine(SendRequestNoResponse(item));
    }
    IEnumerator SendRequestNoResponse(RequestItem item) {
        WWWForm sendForm = LightMessageEncoder.PackMessageWWWForm(item.request);
        WWW req = new WWW(item.url, sendForm);
        yield return req;
        // Logs the body on success or the error text otherwise; the caller receives nothing.
        Debug.Log(string.Format("SendRequestNoResponse {0} result = {1}", item.request.GetType().Name, string.IsNullOrEmpty(req.error) ? req.text : ("false error = " + req.error)));
    }

    /// <summary>
    /// JsonUtility throws on malformed input and the cast yields null for a non-response type; both
    /// end as null so the caller falls back to TryGetErrorCode.
    /// </summary>
    HttpResponseBase ParseJson(string json, Type type) {
        try {
            return JsonUtility.FromJson(json, type) as HttpResponseBase;
        } catch (Exception) {
            return null;
        }
    }
    /// <summary>
    /// Returns null on success, otherwise the localized dialog text. An unmappable body whose raw
    /// JSON also has no readable errorCode becomes a generic error with relogin allowed. Otherwise
    /// a non-zero errorCode is taken from the typed response or the raw JSON and looked up in the
    /// error table, whose entry supplies the text and CanReLogin. Example: errorCode 5 with no
    /// table entry shows "5" and leaves canReLogin as passed in.
    /// </summary>
    string GetErrorMessage(HttpResponseBase response, string content, object request, ref bool canReLogin) {
        int errorCode = 0;
        string errorMsg = null;
        if (response == null && !TryGetErrorCode(content, out errorCode, out errorMsg)) {
            canReLogin = true;
            Debug.LogWarning(string.Format("{0}:{1}\n{2}", request.GetType().Name, content, errorMsg));
            return string.Format(Localization.MsgBoxHttpError, content);
        } else if (response != null && response.errorCode != 0) {
            errorMsg = response.errorMsg;
            errorCode = response.errorCode;
        }
        if (errorCode != 0) {
            ErrorInfo info = LocalResources.ErrorTable.Find(errorCode);
            string errorString = errorCode.ToString();
            if (info != null) {
                errorString = info.Error;
                canReLogin = info.CanReLogin;
            }
            Debug.LogWarning(string.Format("{0}:{1}\n{2}", request.GetType().Name, errorString, errorMsg));
            return string.Format(Localization.MsgBoxHttpError, errorString);
        }
        return null;
    }
    /// <summary>
    /// Succeeds only when the content is a JSON object holding both errorMsg and errorCode and
    /// errorCode parses as an int; any exception along the way yields false with zeroed outputs.
    /// </summary>
    bool TryGetErrorCode(string content, out int errorCode, out string errorMsg) {
        try {
            JsonObject obj = SimpleJson.SimpleJson.DeserializeObject(content) as JsonObject;
            if(obj != null) {
                try {
                    errorMsg = obj["errorMsg"].ToString();
                    return int.TryParse(obj["errorCode"].ToString(), out errorCode);
                } catch (Exception e) {
                    Debug.LogWarning(e);
                }
            }
        } catch(Exception) {
        }
        errorCode = 0;
        errorMsg = null;
        return false;
    }
    /// <summary>
    /// Picks the dialog from the two flags: both show Retry and Relogin, one shows that action plus
    /// OK, and neither shows a tip. Cancel paths clear isBusy before calling onCancel, while Retry
    /// keeps it set because the same request is resent. Nothing is shown when UILobby.Current is
    /// null.
    /// </summary>
    public void ShowError(string error, bool canRelogin, bool canRetry, Delegates.VoidCallback onCancel) {
        if (UILobby.Current != null) {
            if (canRelogin && canRetry) {
                UILobby.Current.ShowMessageBoxYesNo(error, Localization.MsgBoxRetry, Localization.MsgBoxReLogin, Localization.MsgBoxTitle,
                    OnRetry, OnRelogin);
            } else if (canRelogin) {
                UILobby.Current.ShowMessageBoxYesNo(error, Localization.MsgBoxReLogin, Localization.MsgBoxOK, Localization.MsgBoxTitle,
                    OnRelogin, () => { isBusy = false; if (onCancel != null) onCancel(); });
            } else if (canRetry) {
                UILobby.Current.ShowMessageBoxYesNo(error, Localization.MsgBoxRetry, Localization.MsgBoxOK, Localization.MsgBoxTitle,
                    OnRetry, () => { isBusy = false; if (onCancel != null) onCancel(); });
            } else {
                isBusy = false;
                UILobby.Current.ShowTips(error);
                if (onCancel != null) onCancel();
            }

        }
    }
    /// <summary>
    /// Resends curRequest with isBusy still true, so the queue stays blocked until this attempt
    /// resolves.
    /// </summary>
    void OnRetry() {
        StartCoroutine(SendRequest(curRequest));
    }
    /// <summary>
    /// Drops every queued request without calling its callbacks, then loads the relogin scene.
    /// </summary>
    void OnRelogin() {
        isBusy = false;
        reqQueue.Clear();
        SceneManager.LoadScene(m_ReloginScene);
    }
}
