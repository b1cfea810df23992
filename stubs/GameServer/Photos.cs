// Stands in for the game's server and its photo storage: upload tickets, the signed multipart upload
// target of GameUploadManager, the photo list and icon, and the photo files served by URL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameMessages;
using Newtonsoft.Json;

namespace GameServer
{
    public class Photo
    {
        public int id, reviewState;
        public uint owner;
        public string sign, iconURL, fullURL;
        public byte[] icon, full;
        public bool done;
    }

    public partial class LobbyServer
    {
        const int MaxPhotos = 8;
        readonly Dictionary<int, Photo> m_Photos = new Dictionary<int, Photo>();
        int m_NextPhoto = 1;
        /// <summary>False hands out upload tickets without a sign.</summary>
        public bool SignUploads = true;

        /// <summary>Another player sees only the photos that passed review.</summary>
        List<Photo> Photos(Account a, bool all)
        {
            return m_Photos.Values.Where(p => p.owner == a.roleID && p.done && (all || p.reviewState == (int)PhotoReviewState.REVIEW_STATE_SUCCESSFUL))
                .OrderBy(p => p.id).ToList();
        }

        Photo Finish(Photo p, PhotoReviewState state)
        {
            p.done = true;
            p.sign = null;
            p.reviewState = (int)state;
            p.iconURL = URL + "photos/" + p.id + "_icon.jpg";
            p.fullURL = URL + "photos/" + p.id + "_full.jpg";
            m_Photos[p.id] = p;
            return p;
        }

        Photo OwnPhoto(Account me, int id)
        {
            Photo p;
            if (!m_Photos.TryGetValue(id, out p) || p.owner != me.roleID || !p.done)
                throw new LobbyError(Err.PhotoNotFound, "no photo " + id);
            return p;
        }

        object Handle(HttpRequestStartUploadPhoto r, Account me)
        {
            if (Photos(me, true).Count >= MaxPhotos)
                throw new LobbyError(Err.PhotoLimit, "too many photos");
            var p = new Photo { id = m_NextPhoto++, owner = me.roleID, sign = SignUploads ? Token() : null };
            m_Photos[p.id] = p;
            return new HttpResponseStartUploadPhoto { id = p.id, uploadIconURL = URL + "upload/" + p.id + "/icon", uploadFullURL = URL + "upload/" + p.id + "/full", sign = p.sign };
        }

        /// <summary>POST upload/ID/icon|full: the Authorization header must be the ticket's sign and the `sha` field the file's SHA-1.</summary>
        string Upload(string path, string authorization, string contentType, byte[] body)
        {
            string[] parts = path.Split('/');
            int id;
            Photo p;
            lock (m_Lock)
            {
                if (parts.Length != 3 || !int.TryParse(parts[1], out id) || !m_Photos.TryGetValue(id, out p) || p.done || (parts[2] != "icon" && parts[2] != "full"))
                    return UploadReply(1, "no such upload");
                if (p.sign != authorization)
                    return UploadReply(2, "bad sign");
                Dictionary<string, byte[]> form = Multipart(contentType, body);
                byte[] file, sha;
                if (!form.TryGetValue("fileContent", out file) || !form.TryGetValue("sha", out sha) ||
                    !string.Equals(Encoding.ASCII.GetString(sha), MathUtility.SHA1Encode(file), StringComparison.OrdinalIgnoreCase))
                    return UploadReply(3, "file missing or sha mismatch");
                if (parts[2] == "icon")
                    p.icon = file;
                else
                    p.full = file;
                return UploadReply(0, "ok");
            }
        }

        static string UploadReply(int code, string message)
        {
            return JsonConvert.SerializeObject(new { code, message });
        }

        /// <summary>Bytes of "ID_icon.jpg" or "ID_full.jpg"; null when missing.</summary>
        byte[] PhotoFile(string name)
        {
            string[] parts = name.Split('_', '.');
            int id;
            Photo p;
            lock (m_Lock)
            {
                if (parts.Length < 2 || !int.TryParse(parts[0], out id) || !m_Photos.TryGetValue(id, out p) || !p.done)
                    return null;
                return parts[1] == "icon" ? p.icon : parts[1] == "full" ? p.full : null;
            }
        }

        /// <summary>Uploads pass review at once.</summary>
        object Handle(HttpRequestEndUploadPhoto r, Account me)
        {
            Photo p;
            if (!m_Photos.TryGetValue(r.id, out p) || p.owner != me.roleID || p.done)
                throw new LobbyError(Err.PhotoNotFound, "no upload " + r.id);
            if (p.icon == null || p.full == null)
                throw new LobbyError(Err.UploadIncomplete, "upload " + r.id + " incomplete");
            Finish(p, PhotoReviewState.REVIEW_STATE_SUCCESSFUL);
            return new HttpResponseEndUploadPhoto { id = p.id, iconURL = p.iconURL, fullURL = p.fullURL, reviewState = p.reviewState };
        }

        object Handle(HttpRequestPhotoList r, Account me)
        {
            List<Photo> list = Photos(r.requestRoleID == 0 ? me : Role(r.requestRoleID), r.requestRoleID == 0 || r.requestRoleID == me.roleID);
            return new HttpResponsePhotoList
            {
                id = list.Select(p => p.id).ToArray(), iconURL = list.Select(p => p.iconURL).ToArray(),
                fullURL = list.Select(p => p.fullURL).ToArray(), reviewState = list.Select(p => p.reviewState).ToArray()
            };
        }

        object Handle(HttpRequestChangePlayerIcon r, Account me)
        {
            Photo p = OwnPhoto(me, r.id);
            if (p.reviewState != (int)PhotoReviewState.REVIEW_STATE_SUCCESSFUL)
                throw new LobbyError(Err.PhotoNotPassed, "photo " + r.id + " not passed");
            me.iconURL = p.iconURL;
            return new HttpResponseBase();
        }

        /// <summary>Deleting the icon's photo leaves the player without an icon.</summary>
        object Handle(HttpRequestDeletePhoto r, Account me)
        {
            Photo p = OwnPhoto(me, r.id);
            m_Photos.Remove(p.id);
            if (me.iconURL == p.iconURL)
                me.iconURL = "";
            return new HttpResponseBase();
        }
    }
}
