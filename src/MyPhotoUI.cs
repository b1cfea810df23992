/*
 * Shows a photo gallery as a row of thumbnail buttons plus one large preview, either for the local
 * player's photos or for a list passed in through UseOtherPhotoList. Database change events and
 * UseOtherPhotoList only set a dirty flag. Update then rebuilds every thumbnail from the template
 * and reselects the remembered index through OnItemClicked, which drives the preview, the
 * review-state badges and the counter. Images from the platform pickers are cropped, scaled into a
 * full photo and a thumbnail, and uploaded. Set-as-icon and delete act on the selected index of
 * the local photo list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyPhotoUI : MonoBehaviour
{
    /// <summary>
    /// Holds the template button and the badge objects inside it. The badges are set on the
    /// template itself just before each clone, so every copy keeps the state of its own photo.
    /// </summary>
    [System.Serializable]
    public struct ItemParams
    {
        public UISelectableButton m_Template;
        public RemoteTexture m_Icon;
        public GameObject m_StateInReview;
        public GameObject m_StateReviewRejected;
        public GameObject m_StateActiveIcon;
    }

    public ItemParams m_ItemParams;
    public Transform m_ItemContainer;
    public GameObject m_Empty;
    public GameObject m_NotEmpty;
    public RemoteTexture m_Photo;
    public GameObject m_StateInReview;
    public GameObject m_StateReviewRejected;
    public GameObject m_StateReviewSetAsIcon;
    public GameObject m_StateActiveIcon;
    public Text m_NumText;
    /// <summary>
    /// Holds the selected photo index, which is kept across rebuilds and clamped into the new range
    /// when the list is not empty.
    /// </summary>
    private int m_PhotoIdx = 0;
    private bool m_IsDirty = false;
    private List<UISelectableButton> m_ItemList = new List<UISelectableButton>();
    /// <summary>
    /// When these are non-null they replace the local player's info and photo list. Nothing resets
    /// them, so later rebuilds keep showing that list.
    /// </summary>
    private GameMessages.PlayerPublicInfo m_PlayerInfo;
    private GameMessages.HttpResponsePhotoList m_PhotoList;

    private void Awake()
    {
        // The template stays hidden so that only its clones appear, and the page shows the empty
        // state until the first rebuild.
        m_ItemParams.m_Template.gameObject.SetActive(false);
        m_NotEmpty.SetActive(false);
        m_Empty.SetActive(true);
    }

    private void OnEnable()
    {
        AndroidImagePicker.OnImageLoad += OnImageLoad;
        IOSImagePicker.OnImageLoad += OnImageLoad;
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
        LocalPlayerDatabase.OnPhotoListChanged += MarkDirty;
        // The refreshed list arrives through the change events, so they are subscribed before this
        // request.
        LocalPlayerDatabase.RefreshPhotoList();
    }

    private void OnDisable()
    {
        AndroidImagePicker.OnImageLoad -= OnImageLoad;
        IOSImagePicker.OnImageLoad -= OnImageLoad;
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
        LocalPlayerDatabase.OnPhotoListChanged -= MarkDirty;
    }

    private void Update()
    {
        // Deferring the rebuild to Update folds several change events in one frame into a single
        // rebuild.
        if (m_IsDirty)
        {
            UpdateContent();
            m_IsDirty = false;
        }
    }

    private void MarkDirty()
    {
        m_IsDirty = true;
    }

    private void UpdateContent()
    {
        // Old thumbnails are destroyed first, so the container holds one button per photo.
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            Destroy(m_ItemList[i].gameObject);
        }
        m_ItemList.Clear();
        var photoList = m_PhotoList != null ? m_PhotoList : LocalPlayerDatabase.PhotoList;
        var iconURL = m_PlayerInfo != null ? m_PlayerInfo.iconURL : LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        // The iconURL and reviewState arrays are read with the same index, so they must have equal
        // length.
        for (int i = 0; i < photoList.iconURL.Length; ++i)
        {
            var icon = photoList.iconURL[i];
            var state = photoList.reviewState[i];
            m_ItemParams.m_Icon.m_URL = icon;
            if (m_ItemParams.m_StateInReview != null)
            {
                m_ItemParams.m_StateInReview.SetActive(state == (int)GameMessages.PhotoReviewState.REVIEW_STATE_IN_PROGRESS);
            }
            if (m_ItemParams.m_StateReviewRejected != null)
            {
                m_ItemParams.m_StateReviewRejected.SetActive(state == (int)GameMessages.PhotoReviewState.REVIEW_STATE_REJECTED);
            }
            if (m_ItemParams.m_StateActiveIcon != null)
            {
                m_ItemParams.m_StateActiveIcon.SetActive(icon == iconURL);
            }
            var item = Instantiate(m_ItemParams.m_Template);
            // The index is copied to a local so that each listener captures its own value rather
            // than the shared loop variable.
            int idx = i;
            item.transform.SetParent(m_ItemContainer, false);
            item.gameObject.SetActive(true);
            item.onButtonClicked.AddListener(() => { OnItemClicked(idx); });
            m_ItemList.Add(item);
        }
        // Example: with selected index 2 and a list that has shrunk to 2 photos, the index is
        // clamped to 1. With no photos the index is left unchanged and OnItemClicked takes its
        // empty branch.
        if (m_ItemList.Count > 0)
        {
            m_PhotoIdx = Mathf.Clamp(m_PhotoIdx, 0, m_ItemList.Count - 1);
        }
        OnItemClicked(m_PhotoIdx);
    }

    private void OnItemClicked(int idx)
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            m_ItemList[i].Select(i == idx);
        }
        var photoList = m_PhotoList != null ? m_PhotoList : LocalPlayerDatabase.PhotoList;
        var iconURL = m_PlayerInfo != null ? m_PlayerInfo.iconURL : LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        // Any index out of range, including every index when there are no items, shows the empty
        // state instead of a preview.
        if (idx < m_ItemList.Count)
        {
            var state = photoList.reviewState[idx];
            var icon = photoList.iconURL[idx];
            if (m_StateInReview != null)
            {
                m_StateInReview.SetActive(state == (int)GameMessages.PhotoReviewState.REVIEW_STATE_IN_PROGRESS);
            }
            if (m_StateReviewRejected != null)
            {
                m_StateReviewRejected.SetActive(state == (int)GameMessages.PhotoReviewState.REVIEW_STATE_REJECTED);
            }
            if (m_StateReviewSetAsIcon != null)
            {
                // The set-as-icon prompt appears only for an approved photo that is not already
                // the icon.
                m_StateReviewSetAsIcon.SetActive(state == (int)GameMessages.PhotoReviewState.REVIEW_STATE_SUCCESSFUL && icon != iconURL);
            }
            if (m_StateActiveIcon != null)
            {
                m_StateActiveIcon.SetActive(icon == iconURL);
            }
            // Example: selecting the second of three photos passes 2 and 3 to the format.
            m_NumText.text = string.Format(Localization.PhotoNumFormat, idx + 1, m_ItemList.Count);
            m_Photo.gameObject.SetActive(true);
            // The thumbnail's current texture is passed along with the full-size URL.
            m_Photo.SetTexture(photoList.fullURL[idx], m_ItemList[idx].GetComponentInChildren<RemoteTexture>().GetTexture());
            m_NotEmpty.SetActive(true);
            m_Empty.SetActive(false);
        }
        else
        {
            m_NotEmpty.SetActive(false);
            m_Empty.SetActive(true);
        }
        m_PhotoIdx = idx;
    }

    private void OnImageLoad(string path, Texture2D texture)
    {
        // The thumbnail is scaled from the already rescaled photo, so both have the same crop.
        var cropped = TextureUtility.CropTexture(texture, 1.0f);
        var photo = TextureUtility.RescaleAndKeepAspect(cropped, GameSettings.Inst.m_PhotoMaxResolution);
        var thumb = TextureUtility.RescaleAndKeepAspect(photo, GameSettings.Inst.m_PhotoPreviewResolution);
        LocalPlayerDatabase.UploadPhoto(thumb, photo, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsPhotoUploaded, 1);
        });
    }

    private void OnError(string info)
    {
        Debug.LogWarning("ImagePicker:" + info);
    }

    public void OnSetAsPlayerIcon()
    {
        LocalPlayerDatabase.ChangeIcon(LocalPlayerDatabase.PhotoList.id[m_PhotoIdx], () =>
        {
            UILobby.Current.ShowTips(Localization.TipsIconChanged, 1);
        });
    }

    public void OnDeleteClicked()
    {
        // The warning text changes when the selected photo is the player's current icon.
        var msg = LocalPlayerDatabase.PhotoList.iconURL[m_PhotoIdx] == LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL ? Localization.MsgBoxDeletePhotoAsIcon : Localization.MsgBoxDeletePhoto;
        UILobby.Current.ShowMessageBoxYesNo(msg, Localization.MsgBoxDelete, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
        {
            // m_PhotoIdx is read when the user confirms, not when the box opened.
            LocalPlayerDatabase.DeletePhoto(LocalPlayerDatabase.PhotoList.id[m_PhotoIdx], () =>
            {
                UILobby.Current.ShowTips(Localization.TipsPhotoDeleted, 1);
            });
        });
    }

    public void UseOtherPhotoList(GameMessages.PlayerPublicInfo playerInfo, GameMessages.HttpResponsePhotoList photoList)
    {
        m_PlayerInfo = playerInfo;
        m_PhotoList = photoList;
        MarkDirty();
    }

    public void OnAddPhotoClicked()
    {
        AndroidImagePicker.BrowseImage();
    }
}
