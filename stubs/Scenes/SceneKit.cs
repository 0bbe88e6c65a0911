// Stand-in for the Unity scenes and prefabs, built in code: the pieces every scene and prefab builder shares.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneKit
{
    // Where the fish pieces sit around their turning object (at the origin): growing distances, so the
    // scripts' nearest-first order is stable whatever small z they are given. The first sits on the
    // camera's axis, so in Teach3 the pieces' facing target is the identity.
    private static readonly Vector3[] PiecePositions =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(0f, 2f, 0f),
        new Vector3(-3f, 0f, 0f),
        new Vector3(0f, -4f, 0f),
        new Vector3(5f, 0f, 0f),
        new Vector3(0f, 6f, 0f)
    };

    /// <summary>Sets a [SerializeField] field the way the editor's saved data would.</summary>
    public static void Serialize(Component target, string field, object value)
    {
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (info == null)
        {
            throw new MissingFieldException(target.GetType().Name, field);
        }
        info.SetValue(target, value);
    }

    public static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        GameObject obj = new GameObject(name, components);
        if (parent != null)
        {
            obj.transform.SetParent(parent);
        }
        return obj;
    }

    /// <summary>A panel: CanvasGroup (alpha 1 when shown, else 0) + ToolTilePanel, plus the given components.</summary>
    public static GameObject Panel(string name, Transform parent, bool shown, params Type[] components)
    {
        GameObject panel = Obj(name, parent, components);
        CanvasGroup group = panel.AddComponent<CanvasGroup>();
        group.alpha = shown ? 1f : 0f;
        group.blocksRaycasts = shown;
        group.interactable = shown;
        panel.AddComponent<ToolTilePanel>();
        return panel;
    }

    public static Text Label(string name, Transform parent, string text)
    {
        Text label = Obj(name, parent, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    public static GameObject Tagged(GameObject obj, string tag)
    {
        obj.tag = tag;
        return obj;
    }

    /// <summary>What every scene has: "Canvas" with InGame, "FadePanel" (shown), an EventSystem, "Main Camera".</summary>
    public static Transform Common(out GameObject camera)
    {
        Transform canvas = Obj("Canvas", null, typeof(RectTransform), typeof(InGame)).transform;
        Panel("FadePanel", canvas, true);
        Obj("EventSystem", null, typeof(EventSystem));
        camera = Tagged(Obj("Main Camera", null), "MainCamera");
        return canvas;
    }

    public static Transform Common()
    {
        return Common(out _);
    }

    /// <summary>The turning object T at the origin under `parent`, with its sensitivity, and `pieces` fish pieces.</summary>
    public static T Puzzle<T>(Transform parent, float sensitivity, int pieces) where T : MonoBehaviour
    {
        T turner = Obj("Model", parent).AddComponent<T>();
        Serialize(turner, "rotationSensitivity", sensitivity);
        for (int i = 0; i < pieces; i++)
        {
            Tagged(Obj("Piece" + (i + 1), parent), "fish").transform.position = PiecePositions[i];
        }
        return turner;
    }

    /// <summary>The in-game help UI of GamePlay and Teach4: Tag, Help, Help360, HelpBar, Skip, HelpPanel/FullImage.</summary>
    public static void HelpUi(Transform canvas)
    {
        Panel("Tag", canvas, true, typeof(Text));
        Panel("Help", canvas, false);
        Panel("Help360", canvas, true);
        Panel("HelpBar", canvas, false, typeof(Scrollbar));
        Panel("Skip", canvas, false);
        Obj("FullImage", Panel("HelpPanel", canvas, false).transform, typeof(Image));
    }

    /// <summary>A tutorial scene: the puzzle, its "animation" panel and the tips, on top of Common.</summary>
    public static Transform Teach<T>(out GameObject camera) where T : MonoBehaviour
    {
        Transform canvas = Common(out camera);
        Puzzle<T>(Obj("Puzzle", null).transform, Scenes.TeachSensitivity, 3);
        Tagged(Panel("Animation", canvas, true, typeof(Animation)), "animation");
        Panel("HelpContent", canvas, true);
        Panel("HelpFinger", canvas, true);
        return canvas;
    }

    /// <summary>The Share, TeachShare and Restart pages: the picture's texts, the buttons' layout, the feedbacks.</summary>
    public static Transform SharePage()
    {
        Transform canvas = Common();
        canvas.gameObject.AddComponent<ShareCanvasScript>();
        canvas.gameObject.AddComponent<SavePhoto>();
        Label("Name", canvas, "");
        Label("Description", canvas, "");
        Panel("Layout", canvas, true);
        Panel("CopyFeedback", canvas, false);
        Panel("SaveFeedback", canvas, false);
        Panel("SaveErrorFeedback", canvas, false);
        return canvas;
    }
}
