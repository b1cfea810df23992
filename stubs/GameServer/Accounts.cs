// Stands in for the game's server: accounts (tourists keyed by device id, password and phone accounts),
// phone codes, the platform gateway logins and the game login that hands out the session's authKey;
// the accounts and photos are kept in StateFile when one is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameMessages;
using Newtonsoft.Json;

namespace GameServer
{
    using SkinInfo = GameMessages.SkinInfo;
    using PlatformID = GameMessages.PlatformID;

    public class Account
    {
        public uint roleID;
        public string accountName, openID, openKey, loginKey, passwordHash, phone, deviceID, authKey, gameAuthKey;
        public string ip = "0.0.0.0", area = "", iconURL = "";
        public int sex, age, grade = 1, gold = 500, diamonds = 50, coupons = 5, currentSkin = 1;
        public int trophyCount, historyScore, killCount, maxContinueKill, championCount;
        public int changeNameTime, lastSeen;
        public bool pendingGame, gradeSummarySeen;
        public List<SkinInfo> skins = new List<SkinInfo> { new SkinInfo { skinID = 1, expiredTimeStamp = -1 } };
        public HashSet<uint> follows = new HashSet<uint>(), newFans = new HashSet<uint>();
        /// <summary>Flowers received, by sender.</summary>
        public Dictionary<uint, int> flowers = new Dictionary<uint, int>();
        public Dictionary<string, string> storage = new Dictionary<string, string>();
        public HashSet<string> exchanged = new HashSet<string>();
    }

    public partial class LobbyServer
    {
        readonly Dictionary<uint, Account> m_Roles = new Dictionary<uint, Account>();
        readonly Dictionary<string, string> m_PhoneCodes = new Dictionary<string, string>();
        readonly Random m_Random = new Random();
        uint m_NextRole = 10001;
        /// <summary>When set, the accounts and photos are read from this JSON file on Start and written to it after each request.</summary>
        public string StateFile;

        class State
        {
            public uint nextRole;
            public int nextPhoto;
            public List<Account> accounts;
            public List<Photo> photos;
        }

        static readonly JsonSerializerSettings StateJson = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        void LoadState()
        {
            if (StateFile == null || !File.Exists(StateFile))
                return;
            State s = JsonConvert.DeserializeObject<State>(File.ReadAllText(StateFile), StateJson);
            m_Roles.Clear();
            foreach (Account a in s.accounts)
                m_Roles[a.roleID] = a;
            m_NextRole = s.nextRole;
            m_Photos.Clear();
            foreach (Photo p in s.photos)
                m_Photos[p.id] = p;
            m_NextPhoto = s.nextPhoto;
        }

        void SaveState()
        {
            if (StateFile != null)
                File.WriteAllText(StateFile, JsonConvert.SerializeObject(new State { nextRole = m_NextRole, nextPhoto = m_NextPhoto, accounts = m_Roles.Values.ToList(), photos = m_Photos.Values.ToList() }));
        }

        /// <summary>The code last sent to this phone and not yet used (null if none).</summary>
        public string GetPhoneCode(string phone)
        {
            string code;
            lock (m_Lock) return m_PhoneCodes.TryGetValue(phone ?? "", out code) ? code : null;
        }

        /// <summary>The live record (fields may be read or set between requests); null when missing.</summary>
        public Account FindAccount(string accountName)
        {
            lock (m_Lock) return Find(a => a.accountName == accountName);
        }

        /// <summary>The player a StartGame reply gave this gameAuthKey to, for the match server; null when unknown.</summary>
        public Account FindByGameAuthKey(string gameAuthKey)
        {
            lock (m_Lock) return gameAuthKey == null ? null : Find(a => a.gameAuthKey == gameAuthKey);
        }

        Account Find(Func<Account, bool> match)
        {
            return m_Roles.Values.FirstOrDefault(match);
        }

        Account Role(uint roleID)
        {
            Account a;
            if (!m_Roles.TryGetValue(roleID, out a))
                throw new LobbyError(Err.UnknownAccount, "no role " + roleID);
            return a;
        }

        Account NewAccount(string name)
        {
            var a = new Account { roleID = m_NextRole++, openID = Token(), openKey = Token(), loginKey = Token() };
            a.accountName = name ?? "Player" + a.roleID;
            m_Roles[a.roleID] = a;
            return a;
        }

        static string Hash(string password)
        {
            return MathUtility.SHA1Encode(password ?? "");
        }

        Account Authorize(object request)
        {
            Type t = request.GetType();
            Account a;
            if (!m_Roles.TryGetValue((uint)t.GetField("roleID").GetValue(request), out a) || a.authKey == null ||
                a.authKey != (string)t.GetField("authKey").GetValue(request))
                throw new LobbyError(Err.BadAuthKey, "bad authKey");
            a.lastSeen = Now;
            return a;
        }

        void CheckPhoneCode(string phone, string code)
        {
            string sent;
            if (string.IsNullOrEmpty(phone) || !m_PhoneCodes.TryGetValue(phone, out sent) || sent != code)
                throw new LobbyError(Err.BadPhoneCode, "wrong code for " + phone);
            m_PhoneCodes.Remove(phone);
        }

        static PlatformResponseLogin Platform(Account a)
        {
            return new PlatformResponseLogin { accountName = a.accountName, openID = a.openID, openKey = a.openKey, loginKey = a.loginKey, phone = a.phone };
        }

        object Handle(PlatformRequestPhoneAuthCode r)
        {
            if (string.IsNullOrEmpty(r.phone) || r.phone.Length < 6 || r.phone.Length > 15 || !r.phone.All(char.IsDigit))
                throw new LobbyError(Err.BadPhone, "bad phone " + r.phone);
            string code = m_Random.Next(100000, 1000000).ToString();
            m_PhoneCodes[r.phone] = code;
            Write("phone code for " + r.phone + ": " + code);
            return new HttpResponseBase();
        }

        object Handle(PlatformRequestPasswordLogin r)
        {
            Account a = Find(x => x.accountName == r.accountName && x.passwordHash != null);
            if (a == null)
                throw new LobbyError(Err.UnknownAccount, "no password account " + r.accountName);
            if (a.passwordHash != Hash(r.password))
                throw new LobbyError(Err.BadPassword, "wrong password");
            return Platform(a);
        }

        /// <summary>A history account's key: the loginKey, or the device id for a tourist.</summary>
        object Handle(PlatformRequestAutoLogin r)
        {
            Account a = Find(x => x.accountName == r.accountName);
            if (a == null)
                throw new LobbyError(Err.UnknownAccount, "no account " + r.accountName);
            if (string.IsNullOrEmpty(r.loginKey) || (r.loginKey != a.loginKey && r.loginKey != a.deviceID))
                throw new LobbyError(Err.BadPassword, "wrong login key");
            return Platform(a);
        }

        /// <summary>Logs in (or registers) the phone's account; a new password is set when given.</summary>
        object Handle(PlatformRequestPhoneLogin r)
        {
            CheckPhoneCode(r.phone, r.phoneAuthCode);
            Account a = Find(x => x.phone == r.phone);
            if (a == null)
            {
                a = NewAccount(null);
                a.phone = r.phone;
            }
            if (!string.IsNullOrEmpty(r.newPassword))
                a.passwordHash = Hash(r.newPassword);
            return Platform(a);
        }

        /// <summary>Binds the account of openID (a tourist's is its device id) to a phone and password (sent hashed); a tourist stops being one.</summary>
        object Handle(PlatformRequestBind r)
        {
            Account a = Find(x => x.openID == r.openID || x.deviceID == r.openID);
            if (a == null)
                throw new LobbyError(Err.UnknownAccount, "no account with openID " + r.openID);
            if (Find(x => x.phone == r.phone && x != a) != null)
                throw new LobbyError(Err.PhoneUsed, "phone bound to another account");
            if (string.IsNullOrEmpty(r.password))
                throw new LobbyError(Err.EmptyText, "empty password");
            CheckPhoneCode(r.phone, r.phoneAuthCode);
            a.phone = r.phone;
            a.passwordHash = r.password;
            a.deviceID = null;
            a.loginKey = Token();
            return Platform(a);
        }

        object Handle(PlatformRequestResetPassword r)
        {
            Account a = string.IsNullOrEmpty(r.phone) ? null : Find(x => x.phone == r.phone);
            if (a == null)
                throw new LobbyError(Err.UnknownAccount, "no account with phone " + r.phone);
            if (string.IsNullOrEmpty(r.newPassword))
                throw new LobbyError(Err.EmptyText, "empty password");
            CheckPhoneCode(r.phone, r.phoneAuthCode);
            a.passwordHash = Hash(r.newPassword);
            a.loginKey = Token();
            return new PlatformResponseResetPassword { accountName = a.accountName, loginKey = a.loginKey };
        }

        /// <summary>A tourist logs in by device id (made on first sight); others by the gateway's openID and openKey.</summary>
        object Handle(HttpRequestLogin r)
        {
            Account a;
            if (r.pfID == (int)PlatformID.Tourist)
            {
                if (string.IsNullOrEmpty(r.openID))
                    throw new LobbyError(Err.UnknownAccount, "no device id");
                a = Find(x => x.deviceID == r.openID);
                if (a == null)
                {
                    a = NewAccount(null);
                    a.accountName = "Tourist" + a.roleID;
                    a.deviceID = r.openID;
                }
            }
            else
            {
                a = Find(x => x.openID == r.openID && x.openKey == r.openKey);
                if (a == null)
                    throw new LobbyError(Err.BadPassword, "wrong openID or openKey");
            }
            a.authKey = Token();
            a.ip = m_IP;
            a.lastSeen = Now;
            return new HttpResponseLogin { authKey = a.authKey, accountName = a.accountName, roleID = a.roleID, serverTimeStamp = Now, changeAccountNameTimeStamp = a.changeNameTime };
        }

        /// <summary>An account with a phone proves it with a code sent to that phone.</summary>
        object Handle(HttpRequestResetAccountName r, Account me)
        {
            if (string.IsNullOrEmpty(r.newAccountName))
                throw new LobbyError(Err.EmptyText, "empty name");
            if (Find(x => x.accountName == r.newAccountName && x != me) != null)
                throw new LobbyError(Err.NameTaken, "name taken");
            if (me.phone != null)
            {
                if (r.phone != me.phone)
                    throw new LobbyError(Err.BadPhone, "not this account's phone");
                CheckPhoneCode(r.phone, r.phoneAuthCode);
            }
            me.accountName = r.newAccountName;
            me.changeNameTime = Now;
            return new HttpResponseResetAccountName { newAccountName = me.accountName };
        }

        object Handle(HttpRequestResetSexAge r, Account me)
        {
            if (r.sex < 0 || r.sex > 1 || r.age < 0 || r.age > 150)
                throw new LobbyError(Err.BadValue, "bad sex or age");
            me.sex = r.sex;
            me.age = r.age;
            return new HttpResponseResetSexAge { sex = me.sex, age = me.age };
        }
    }
}
