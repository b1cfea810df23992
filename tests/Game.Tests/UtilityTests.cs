// Issue 8: the utility components in a scene of their own, run by the player loop.
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScenes;

/// <summary>
/// Each test builds its scene from code and steps it with PlayerLoop.RunFrame, so timings are
/// counted in frames and asserted through Unity's null overload, which makes a destroyed object
/// compare equal to null.
/// </summary>
public class UtilityTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so resetting at both
    /// ends stops objects from leaking between tests.
    /// </summary>
    public UtilityTests() { Reset(); }

    public void Dispose() { Reset(); }

    /// <summary>
    /// The RectTransform is added first so that UI components and the later RectTransform casts
    /// work on every object made here; false keeps local values when reparenting.
    /// </summary>
    static T Make<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.RunFrame(); }

    [Fact]
    public void Job2_DestroyAfterATimeWhenChildlessOrOnCall()
    {
        var onTime = Make<DestroyOnTime>("OnTime");
        onTime.m_Time = 0.5f;
        var itself = Make<DestoryItelf>("Itself");
        itself.DestoryTime = 0.2f;
        var parent = Make<DestroyOnNoChild>("Parent");
        var child = new GameObject("Child");
        child.transform.SetParent(parent.transform, false);
        var call = Make<DestroyCallback>("Call");
        var callNow = Make<DestroyCallback>("CallNow");

        // DestroyThis is expected to defer removal past the current frame, while
        // DestroyThisImmediate removes the object at once.
        call.DestroyThis();
        Assert.True(call != null);
        callNow.DestroyThisImmediate();
        Assert.True(callNow == null);
        Frames(2);
        Assert.True(call == null);
        Assert.True(onTime != null && itself != null && parent != null);
        // The frame counts are set so the 0.2 s component is gone after 12 frames, the 0.5 s one
        // survives that and is gone after 20.
        Frames(10);
        Assert.True(itself == null);
        Assert.True(onTime != null);
        Frames(8);
        Assert.True(onTime == null);
        Assert.True(parent != null);
        // The parent must outlive its child; two frames let the deferred child removal land and
        // the parent then see that it has no children.
        UnityEngine.Object.Destroy(child);
        Frames(2);
        Assert.True(parent == null);
    }

    [Fact]
    public void Job2_PinCopyShadeCropCreateAndKillTweens()
    {
        var position = Make<FixedPosition>("Position");
        position.m_WorldPosition = new Vector3(1, 2, 3);
        var height = Make<FixedPosY>("Height");
        height.m_PosY = 5f;
        var startOnly = Make<FixedPosY>("StartOnly");
        startOnly.m_UpdateEveryFrame = false;
        var rotation = Make<FixedRotation>("Rotation");
        rotation.m_Rotation = new Vector3(0, 0, 90);
        // One frame first lets each component run its start logic before the transforms are moved
        // away.
        Frames(1);
        position.transform.position = height.transform.position = startOnly.transform.position = new Vector3(7, 7, 7);
        rotation.transform.rotation = Quaternion.identity;
        Frames(1);
        Assert.Equal(new Vector3(1, 2, 3), position.transform.position);
        Assert.Equal(new Vector3(7, 5, 7), height.transform.position);
        // m_UpdateEveryFrame is false, so this one is pinned only at start and keeps the later
        // move.
        Assert.Equal(new Vector3(7, 7, 7), startOnly.transform.position);
        // A 90° turn about z maps right onto up, so the distance is zero to three decimals.
        Assert.Equal(0f, Vector3.Distance(Vector3.up, rotation.transform.rotation * Vector3.right), 3);

        var source = Make<Text>("Source");
        var copy = Make<MatchRectTransform>("Copy");
        copy.m_Target = source.rectTransform;
        source.rectTransform.offsetMin = new Vector2(3, 4);
        source.rectTransform.offsetMax = new Vector2(-5, -6);
        var copyText = new GameObject("CopyText", typeof(RectTransform), typeof(Text)).AddComponent<MatchTextContent>();
        copyText.m_TaretText = source;
        source.text = "Hello";
        Frames(1);
        Assert.Equal(new Vector2(3, 4), ((RectTransform)copy.transform).offsetMin);
        Assert.Equal(new Vector2(-5, -6), ((RectTransform)copy.transform).offsetMax);
        Assert.Equal("Hello", copyText.GetComponent<Text>().text);

        source.gameObject.AddComponent<Gradient>();
        source.rectTransform.sizeDelta = new Vector2(100, 40);
        var mesh = source.BuildMesh();
        var vertex = new UIVertex();
        mesh.PopulateUIVertex(ref vertex, 0);
        // With Gradient added, vertex 0 comes out black and vertex 1 white.
        Assert.Equal(new Color32(0, 0, 0, 255), vertex.color);
        mesh.PopulateUIVertex(ref vertex, 1);
        Assert.Equal(new Color32(255, 255, 255, 255), vertex.color);

        var image = Make<RawImage>("Image");
        image.texture = new Texture2D(200, 100);
        image.rectTransform.sizeDelta = new Vector2(300, 10);
        var tall = image.gameObject.AddComponent<ImageSizeCropper>();
        Frames(1);
        // The texture is 200×100, a 2:1 ratio, so a width of 300 gives a height of 150.
        Assert.Equal(new Vector2(300, 150), image.rectTransform.rect.size);
        tall.m_Horizontal = true;
        image.rectTransform.sizeDelta = new Vector2(10, 50);
        Frames(1);
        // In horizontal mode the height drives the width: 50 × 2 gives 100.
        Assert.Equal(new Vector2(100, 50), image.rectTransform.rect.size);

        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.orthographicSize = 10f;
        camera.transform.position = new Vector3(0, 0, -10f);
        var creator = new GameObject("Creator").AddComponent<CreateObjectOnMouse>();
        creator.ob = new GameObject("Fx");
        // With orthographic size 10 the view spans ±10 vertically and ±10·aspect horizontally, so
        // a pointer at the right edge and mid-height maps to (10·aspect, 0); the z of 0 lies 10
        // units in front of the camera.
        Input.mousePosition = new Vector3(Screen.width, Screen.height / 2f, 0);
        creator.CreateFx();
        // Instantiate appends "(Clone)" to the copy's name.
        Assert.Equal(new Vector3(10f * camera.aspect, 0, 0), Find("Fx(Clone)").transform.position);

        var tweened = Make<CanvasGroup>("Tweened").gameObject.AddComponent<UIAutoDestoryTweens>();
        var scale = tweened.transform.DOScale(2f, 1f);
        var fade = tweened.GetComponent<CanvasGroup>().DOFade(0f, 1f);
        UnityEngine.Object.Destroy(tweened.gameObject);
        Frames(1);
        // Destroying the object is expected to kill both tweens within one frame, well before
        // their one-second length runs out.
        Assert.False(scale.IsPlaying());
        Assert.False(fade.IsPlaying());
    }
}
