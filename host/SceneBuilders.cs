// The scenes: a builder per scene name creates its objects and sets their fields as the scene file would; the parts they share.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// A table of scene names and builders is registered with SceneManager, so loading a scene by
    /// name runs its builder, and the builders make their objects through the helpers here. Root
    /// makes an inactive top-level object and records it in a shared list; Activate later turns
    /// every recorded root on in creation order and empties the list. The other helpers make a UI
    /// child with a RectTransform under a parent and attach one component together with the
    /// sub-objects and fields it reads, such as a labelled button, remote image, grade, rank,
    /// player info block or follow toggle.
    /// </summary>
    public static class SceneBuilders
    {
        /// <summary>
        /// Keys are the scene names handed to SceneManager.RegisterBuilder. "Guide1" wraps
        /// GuideScene.Build(1) in a lambda because the table holds parameterless actions.
        /// </summary>
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>
        {
            { "Loading", LobbyScenes.BuildLoading },
            { "Lobby", LobbyScenes.BuildLobby },
            { "Guide1", () => GuideScene.Build(1) },
            { MultiPlayerScene.Name, MultiPlayerScene.Build },
        };

        /// <summary>
        /// The roots made by Root since the last Activate, shared by every builder.
        /// </summary>
        static readonly List<GameObject> s_Roots = new List<GameObject>();

        public static void RegisterAll()
        {
            foreach (var kv in s_Builders) SceneManager.RegisterBuilder(kv.Key, kv.Value);
        }

        /// <summary>A new inactive root object (a UI one has a RectTransform); Activate wakes it.</summary>
        internal static GameObject Root(string name, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // While it is inactive, the components on it and its children get no Awake or
            // OnEnable, so their fields can be set before Activate wakes them.
            go.SetActive(false);
            s_Roots.Add(go);
            return go;
        }

        internal static T Root<T>(string name, bool ui = false) where T : Component
        {
            return Root(name, ui).AddComponent<T>();
        }

        /// <summary>Activates the roots in the order they were made, as the scene loads.</summary>
        public static void Activate()
        {
            foreach (var go in s_Roots)
                go.SetActive(true);
            // Clearing makes a second Activate do nothing and lets the next scene's roots start a
            // fresh list.
            s_Roots.Clear();
        }

        internal static GameObject Child(GameObject parent, string name, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the child's local position, rotation and scale as made, instead
            // of changing them to keep its world placement under the parent.
            go.transform.SetParent(parent.transform, false);
            // A child made inactive stays hidden even after its root is activated.
            go.SetActive(active);
            return go;
        }

        /// <summary>Fills its parent.</summary>
        internal static GameObject Stretch(GameObject go)
        {
            // The cast throws when the object has no RectTransform, so this is only for UI objects
            // such as those Child makes.
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Anchors at the parent's corners with a zero size delta make the rect exactly the
            // parent's size.
            rt.sizeDelta = Vector2.zero;
            return go;
        }

        /// <summary>A curve through (time, value) pairs, straight between them.</summary>
        internal static AnimationCurve Linear(params float[] pairs)
        {
            // Integer division drops an odd last value: five numbers give two keys.
            var keys = new Keyframe[pairs.Length / 2];
            for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(pairs[2 * i], pairs[2 * i + 1]);
            // Each inner tangent is the slope of the segment between two neighbouring keys. For
            // Linear(0, 0, 1, 2) the first key's out tangent and the second key's in tangent are
            // both (2 − 0) / (1 − 0) = 2, so the curve is a straight line. The first in tangent
            // and the last out tangent keep the Keyframe constructor's 0.
            for (int i = 0; i + 1 < keys.Length; i++)
                keys[i].outTangent = keys[i + 1].inTangent = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
            return new AnimationCurve(keys);
        }

        internal static Text Txt(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<Text>();
        }

        internal static Button Btn(GameObject parent, string name, UnityAction onClick)
        {
            var button = Child(parent, name).AddComponent<Button>();
            // A null handler leaves the button without a listener, so a caller can attach one that
            // belongs to a component added later, as the flower buttons do.
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>A button with an image and a label of its name.</summary>
        internal static Button TextButton(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<Image>();
            // The label shows the object's name, so TextButton(page, "Back") reads "Back".
            Child(go, "Text").AddComponent<Text>().text = name;
            return go.AddComponent<Button>();
        }

        internal static RemoteTexture Remote(GameObject parent, string name)
        {
            var remote = Child(parent, name).AddComponent<RemoteTexture>();
            // The RawImage goes on the same object as the RemoteTexture that fills it.
            remote.m_Image = remote.gameObject.AddComponent<RawImage>();
            return remote;
        }

        internal static GradeItem Grade(GameObject parent, string name)
        {
            var grade = Child(parent, name).AddComponent<GradeItem>();
            grade.m_Icon = Child(grade.gameObject, "Icon").AddComponent<Image>();
            grade.m_Name = Txt(grade.gameObject, "Name");
            return grade;
        }

        internal static UIRankText Rank(GameObject parent, string name)
        {
            var rank = Child(parent, name).AddComponent<UIRankText>();
            // The Text sits on the rank object itself rather than on a child.
            rank.m_Text = rank.gameObject.AddComponent<Text>();
            return rank;
        }

        internal static PlayerInfoUI Info(GameObject parent)
        {
            var go = Child(parent, "PlayerInfo");
            var info = go.AddComponent<PlayerInfoUI>();
            info.m_AccountName = Txt(go, "AccountName");
            info.m_AccountIcon = Remote(go, "Icon");
            info.m_Grade = Grade(go, "Grade");
            info.m_SexText = Txt(go, "Sex");
            var sex = Child(go, "SexImage");
            sex.AddComponent<Image>();
            info.m_SexImage = sex.AddComponent<UIStateImage>();
            // Two sprite slots, left unset.
            info.m_SexImage.m_States = new Sprite[2];
            info.m_AgeText = Txt(go, "Age");
            info.m_RegionText = Txt(go, "Region");
            return info;
        }

        internal static FollowStateItem Follow(GameObject parent)
        {
            var follow = Child(parent, "FollowState").AddComponent<FollowStateItem>();
            // Both buttons call handlers on the follow item that owns them.
            follow.m_Follow = Btn(follow.gameObject, "Follow", follow.OnClickFollow).gameObject;
            follow.m_CancelFollow = Btn(follow.gameObject, "CancelFollow", follow.OnClickCancelFollow).gameObject;
            return follow;
        }
    }
}
