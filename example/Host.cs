// Unity's part: the frame loop and the user's input. Each typed command is handed to the objects
// it names, then one frame runs so that its effects show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    public const float frameTime = 1f / 30f;

    readonly TextWriter output;
    readonly PointerEventData pointer = new PointerEventData(null);

    /// <summary>Frames wait for real time while web requests are answered.</summary>
    public bool realTime { get; set; }

    public Host(TextWriter output)
    {
        this.output = output;
    }

    public void start(string firstScene)
    {
        Engine.reset();
        Scenes.registerAll();
        Engine.build(Scenes.buildManagers);
        SceneManager.LoadScene(firstScene);
        Engine.frame(frameTime);
    }

    /// <summary>Runs frames for the given seconds of game time.</summary>
    public void run(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += frameTime)
        {
            Engine.frame(frameTime);
            if (realTime && UnityEngine.Networking.UnityWebRequest.inFlight > 0)
                Thread.Sleep((int)(frameTime * 1000));
        }
    }

    /// <summary>Runs one command; false when the program should end.</summary>
    public bool execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "key":
                Input.pressKey();
                break;
            case "click":
                click(find(string.Join(" ", words.Skip(1))));
                break;
            case "pointer":
                // Paths may hold spaces; two numbers at the end are the pointer's place.
                float x = 0, y = 0;
                bool hasAt = words.Length >= 5 && float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    & float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                string path = string.Join(" ", words.Skip(2).Take(words.Length - (hasAt ? 4 : 2)));
                pointerEvent(words[1], find(path), hasAt ? new Vector2(x, y) : (Vector2?)null);
                break;
            case "show":
                show();
                return true;
            default:
                output.WriteLine("unknown command: " + words[0]);
                return true;
        }
        Engine.frame(frameTime);
        return true;
    }

    static GameObject find(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null)
            throw new ArgumentException("no active object at " + path);
        return go;
    }

    /// <summary>A click: the object's Button, else its pointer handlers (down, up, click).</summary>
    public void click(GameObject target)
    {
        Vector2 at = target.transform.position;
        if (target.GetComponent<Button>() != null)
        {
            pointerEvent("click", target, at);
            return;
        }
        pointerEvent("down", target, at);
        pointerEvent("up", target, at);
        pointerEvent("click", target, at);
    }

    /// <summary>One pointer event, handed as Unity's event system does: enter and exit to the object
    /// and its parents, the others to the nearest one that handles them; each handler of that
    /// object gets the event.</summary>
    public void pointerEvent(string kind, GameObject target, Vector2? at = null)
    {
        Vector2 position = at ?? target.transform.position;
        pointer.position = position;
        Input.mousePosition = position;
        switch (kind)
        {
            case "enter":
                foreach (var h in target.GetComponentsInParent<IPointerEnterHandler>()) h.OnPointerEnter(pointer);
                break;
            case "exit":
                foreach (var h in target.GetComponentsInParent<IPointerExitHandler>()) h.OnPointerExit(pointer);
                break;
            case "down":
                Input.setMouseButton(0, true);
                pointer.pointerPress = handlerOf<IPointerClickHandler>(target) ?? handlerOf<IPointerDownHandler>(target);
                pointer.pointerDrag = handlerOf<IDragHandler>(target);
                pointer.selectedObject = pointer.pointerPress;
                foreach (var h in handlersOf<IPointerDownHandler>(target)) h.OnPointerDown(pointer);
                break;
            case "drag":
                foreach (var h in handlersOf<IDragHandler>(pointer.pointerDrag ?? target)) h.OnDrag(pointer);
                break;
            case "up":
                Input.setMouseButton(0, false);
                foreach (var h in handlersOf<IPointerUpHandler>(target)) h.OnPointerUp(pointer);
                break;
            case "click":
                foreach (var h in handlersOf<IPointerClickHandler>(target)) h.OnPointerClick(pointer);
                pointer.pointerPress = null;
                pointer.pointerDrag = null;
                break;
            default:
                throw new ArgumentException("unknown pointer event " + kind);
        }
    }

    static GameObject handlerOf<T>(GameObject target)
    {
        for (Transform t = target.transform; t != null; t = t.parent)
            if (t.GetComponent<T>() != null) return t.gameObject;
        return null;
    }

    static T[] handlersOf<T>(GameObject target) => handlerOf<T>(target)?.GetComponents<T>() ?? new T[0];

    /// <summary>Prints the loaded scenes' active objects with their texts, colours and alpha.</summary>
    public void show()
    {
        foreach (Scene scene in SceneManager.loadedScenes)
        {
            output.WriteLine("== " + scene.name);
            foreach (GameObject root in scene.GetRootGameObjects())
                show(root.transform, root.name);
        }
    }

    void show(Transform t, string path)
    {
        if (!t.gameObject.activeInHierarchy)
            return;
        output.WriteLine(path + describe(t.gameObject));
        foreach (Transform child in t)
            show(child, path + "/" + child.name);
    }

    static string describe(GameObject go)
    {
        string s = string.Empty;
        foreach (Component c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case Text text:
                    s += $" text=\"{text.text.Replace("\n", "\\n")}\"";
                    break;
                case TMP_Text tmp:
                    s += $" text=\"{tmp.text.Replace("\n", "\\n")}\"";
                    break;
                case RawImage raw:
                    // A downloaded picture has no name: its size stands for it.
                    s += $" image={(raw.texture == null ? "none" : raw.texture.name != "" ? raw.texture.name : raw.texture.width + "x" + raw.texture.height)}";
                    break;
                case Button button:
                    s += button.interactable ? " [button]" : " [button, off]";
                    break;
                case CanvasGroup group:
                    s += $" alpha={group.alpha.ToString("0.00", CultureInfo.InvariantCulture)}";
                    break;
            }
            if (c is Graphic g && !(c is Button))
                s += " color=" + colour(g.color);
        }
        if (go.transform.localScale != Vector3.one)
            s += " scale=" + go.transform.localScale;
        // Objects of the world show where they are on the screen, for the pointer commands.
        Camera cam = Camera.main;
        if (!(go.transform is RectTransform) && cam != null && go.GetComponent<Camera>() == null)
        {
            Vector3 p = cam.WorldToScreenPoint(go.transform.position);
            s += string.Format(CultureInfo.InvariantCulture, " at=({0:0} {1:0})", p.x, p.y);
        }
        return s;
    }

    static string colour(Color c) => string.Format(CultureInfo.InvariantCulture, "({0:0.00},{1:0.00},{2:0.00},{3:0.00})", c.r, c.g, c.b, c.a);
}
