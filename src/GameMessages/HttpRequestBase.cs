/*
 * Base types for every message: HttpResponseBase holds the error fields GameHttpManager checks,
 * and HttpRequestCommon copies the logged-in credentials and device ID into each request when it
 * is constructed.
 */
using UnityEngine;

namespace GameMessages {
    public class HttpResponseBase {
        public int errorCode;
        public string errorMsg;
    }
    public class HttpRequestCommon<T> : HttpRequestBase<T> where T:HttpResponseBase {
        public string authKey = LocalPlayerDatabase.LoginInfo.authKey;
        public string accountName = LocalPlayerDatabase.LoginInfo.accountName;
        public uint roleID = LocalPlayerDatabase.LoginInfo.roleID;
        public string deviceID = VirtualUniqueDeviceID.current;
    }
}
