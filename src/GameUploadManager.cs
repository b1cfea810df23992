/*
 * Uploads a byte array to a URL as a multipart form POST and reports the result through an
 * HttpAsyncCallback. Upload starts the TencentUpload coroutine and returns the callback object at
 * once. The coroutine shows the wait UI, sends the request with the sign as the Authorization
 * header, parses the JSON reply into Response, and calls onSuccess only when code is 0. Every
 * failure goes through ShowError, which shows a lobby message box if a lobby exists and otherwise
 * calls onFailure directly. One instance persists across scene loads, and later copies destroy
 * themselves in Awake.
 */
using GameMessages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Experimental.Networking;

/// <summary>
/// 上传数据到服务器
/// </summary>
public class GameUploadManager : MonoBehaviour
{
    public static GameUploadManager Inst;

    //等待界面
    public UIWait m_Waiting;

    void Awake()
    {
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }
        Inst = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 上传
    /// </summary>
    public HttpAsyncCallback Upload(string url, string sign, byte[] data)
    {
        // StartCoroutine runs TencentUpload up to its first yield before returning, so with an
        // empty sign the error path runs, and cb.onFailure is read, before the caller holds cb.
        HttpAsyncCallback cb = new HttpAsyncCallback();
        StartCoroutine(TencentUpload(url, sign, data, cb));
        return cb;
    }

    IEnumerator TencentUpload(string url, string sign, byte[] data, HttpAsyncCallback cb)
    {
        if (string.IsNullOrEmpty(sign))
        {
            ShowError(string.Format(Localization.MsgBoxHttpError, Localization.ErrorNoSign), cb.onFailure);
            yield break;
        }
        // Shown only after the sign check, so the empty-sign exit has nothing to hide; every later
        // exit comes after the Hide call that follows the request.
        UIWait.Show(m_Waiting, true);
        Dictionary<String, String> row = new Dictionary<String, String>();
        row.Add("op", "upload");
        row.Add("insertOnly", "0");
        row.Add("sha", MathUtility.SHA1Encode(data));
        // The boundary is a run of dashes plus the current tick count in hexadecimal, and the same
        // string goes into both the body and the Content-Type header.
        String boundary = "---------------" + DateTime.Now.Ticks.ToString("x");

        byte[] postBytes = SerializeMultipartForm(boundary, row, data);

        UnityWebRequest request = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(postBytes));
        request.useHttpContinue = false;
        request.SetRequestHeader("Authorization", sign);
        request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + boundary);
        yield return request.Send();
        UIWait.Hide();
        if (!string.IsNullOrEmpty(request.error))
        {
            ShowError(string.Format(Localization.MsgBoxHttpError, request.error), cb.onFailure);
            Debug.LogWarning(string.Format("TencentUpload:{0}", request.error));
            yield break;
        }
        string result = request.downloadHandler.text;
        Response response = this.ParseJson(result);
        // Response.code starts at -1 and only 0 counts as success, so a failed parse or any
        // nonzero code takes this branch, with ErrorUnknown as the text when parsing returned
        // null.
        if (response == null || response.code != 0)
        {
            String message = response != null ? response.message : Localization.ErrorUnknown;
            Debug.LogWarning(string.Format("TencentUpload:{0}", message));
            ShowError(string.Format(Localization.MsgBoxHttpError, message), cb.onFailure);
            yield break;
        }
        if (cb.onSuccess != null)
            cb.onSuccess();
    }

    void ShowError(String msg, Delegates.VoidCallback clicked)
    {
        // Without a lobby the callback runs immediately; with one, it is handed to the message box
        // instead.
        if (UILobby.Current != null)
        {
            UILobby.Current.ShowMessageBoxOK(msg, Localization.MsgBoxOK, Localization.MsgBoxTitle, clicked);
            return;
        }
        if (clicked != null)
            clicked();
    }

    //解析body
    Response ParseJson(string json)
    {
        try
        {
            return JsonUtility.FromJson(json, typeof (Response)) as Response;
        }
        catch (Exception)
        {
            return null;
        }
    }

    //以流的方式post 文件，
    static byte[] SerializeMultipartForm(string boundary, Dictionary<string, string> form, byte[] file)
    {
        MemoryStream formDataStream = new MemoryStream();

        // Each form field is written as CRLF, two dashes and the boundary, CRLF, its
        // Content-Disposition header, a blank line and then the value. The file part follows, with
        // a fixed filename and the octet-stream type, and the body ends with CRLF, the boundary
        // wrapped in two dashes on each side, and a final CRLF. For example, the op field produces
        // a boundary line, a header naming op, an empty line and the text upload.
        byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
        byte[] endBoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

        StringBuilder sb = new StringBuilder();
        foreach (string key in form.Keys)
        {
            sb.Append("\r\n--" + boundary + "\r\n");
            sb.Append("Content-Disposition: form-data; name=\"" + key + "\"\r\n\r\n");
            sb.Append(form[key]);
        }

        byte[] fieldBytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(sb.ToString());
        formDataStream.Write(fieldBytes, 0, fieldBytes.Length);

        formDataStream.Write(boundarybytes, 0, boundarybytes.Length);

        string formitemString = string.Format("Content-Disposition: form-data; name=\"fileContent\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
            "fileContent.dat");
        byte[] formitemBytes = System.Text.Encoding.UTF8.GetBytes(formitemString);
        formDataStream.Write(formitemBytes, 0, formitemBytes.Length);
        formDataStream.Write(file, 0, file.Length);

        // Add the end of the request. Start with a newline
        formDataStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);

        // Dump the Stream into a byte[]
        formDataStream.Position = 0;
        byte[] formData = new byte[formDataStream.Length];
        formDataStream.Read(formData, 0, formData.Length);
        formDataStream.Close();
        return formData;
    }

    [Serializable]
    class Response
    {
        public string message;
        public int code = -1;
    }
}
