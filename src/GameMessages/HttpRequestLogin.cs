/*
 * Declares the empty generic request base whose type argument ties each request to its response
 * class, plus the login pair, which derives from that base directly and so sends no auth fields.
 */
using LightNet;
using System;
using UnityEngine;

namespace GameMessages {
    public class HttpRequestBase<T> where T : HttpResponseBase {
    }
    [Serializable]
    [MessageID(30001)]
    public class HttpRequestLogin : HttpRequestBase<HttpResponseLogin>{
        public string openID;
        public string openKey;
        public int pfID;
        public string version;
    }
    [Serializable]
    public class HttpResponseLogin : HttpResponseBase {
        public string authKey;
        public string accountName;
        public uint roleID;
        public int serverTimeStamp;
        public int changeAccountNameTimeStamp;
    }
}
