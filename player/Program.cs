// The player: what the Unity player does for Taltedex — loads the first scene, runs frames and feeds the input typed on its standard input (or read from a script file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

internal static class Program
{
    /// <summary>
    /// Every frame advances game time by this fixed step, so "wait 60" is one second of game time,
    /// however long the frames take to run.
    /// </summary>
    private const float FrameTime = 1f / 60f;

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static int Main(string[] args)
    {
        PlayerHost.ResourcesPath = FindResources();
        // A relative TALTEDEX_DATA is resolved here, against the directory the player was started
        // in, before the working directory changes below.
        PlayerHost.DataPath = FindDataPath();
        // DoNotVerify may name a folder that does not exist yet. It is created here because
        // SetCurrentDirectory below needs it.
        Directory.CreateDirectory(PlayerHost.DataPath);
        Say("resources: " + (PlayerHost.ResourcesPath ?? "(none)"));
        Say("data: " + PlayerHost.DataPath);

        TextReader input = Console.In;
        // With an argument, commands come from that file instead of standard input. A missing file
        // ends the run with exit code 2 before any scene loads.
        if (args.Length > 0)
        {
            if (!File.Exists(args[0]))
            {
                Say("error: no script file " + args[0]);
                return 2;
            }
            input = new StreamReader(args[0]);
        }

        // the game writes its project files (a level saved in the level editor, the editor's settings) under
        // Assets/ of the working directory, as the Unity player does beside the game: here the data folder
        Directory.SetCurrentDirectory(PlayerHost.DataPath);
        // the Unity editor's working directory, the project, holds the shipped animations under Assets/ as well, as the
        // importer writes them (UTF-16): the animation editor's Save indexes them with the composite it saved
        // (Animation/meshAnimator.txt, which the next start reads before the game's own); so does the data folder
        string animation = PlayerHost.ResourcesPath == null ? null : Path.Combine(PlayerHost.ResourcesPath, "Common", "Animation");
        // Without resources nothing is copied. Each *MA.txt is rewritten on every start, at the
        // same relative path, overwriting the copy of an earlier run.
        foreach (string file in animation == null ? new string[0] : Directory.GetFiles(animation, "*MA.txt", SearchOption.AllDirectories))
        {
            // The path is relative, so it lands in the data folder only because the working
            // directory was changed above.
            string copy = Path.Combine("Assets", "Resources", "Common", "Animation", Path.GetRelativePath(animation, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark, whatever
            // encoding the source file had.
            File.WriteAllText(copy, File.ReadAllText(file), Encoding.Unicode);
        }

        // The scene exists before the first command is read, so even a leading "wait" runs frames
        // of the loaded game.
        LoadFirstScene();

        string line = string.Empty;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are neither echoed nor run.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            // Each command is echoed before it runs, so its output and errors follow it in the
            // log.
            Say(line);
            if (!Run(line))
            {
                break;
            }
        }
        // line is null only when the input ran out; after "quit" it still holds that command. Both
        // ways the exit code is 0.
        if (line == null)
        {
            Say("end of input");
        }
        Console.Out.Flush();
        return 0;
    }

    // the first scene: the Launcher's object, holding the main camera (which the game finds with Camera.main and
    // keeps across its scene loads, so it lives under the Launcher's DontDestroyOnLoad object)
    private static void LoadFirstScene()
    {
        GameObject launcher = new GameObject("Launcher");
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.SetParent(launcher.transform, false);
        // The camera sits at z -1000. With the far plane at 3000, it draws objects up to about z
        // 2000.
        cameraObject.transform.localPosition = new Vector3(0f, 0f, -1000f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        // This is half the view height, so the camera shows 10.8 world units from bottom to top.
        camera.orthographicSize = 5.4f;
        camera.farClipPlane = 3000f;

        // With an assembly-qualified name, GetType returns null rather than throwing when the type
        // or assembly is absent.
        Type launcherType = Type.GetType("ni.core.Launcher, Assembly-CSharp");
        if (launcherType == null)
        {
            Say("error: ni.core.Launcher is not in Assembly-CSharp (left out of the build?); running the scene without it");
            return;
        }
        try
        {
            // the game keeps its saves (player profiles) in Game2.DataPath(): the player's data path
            global::Application.Game2.DataPath(PlayerHost.DataPath);
            launcher.AddComponent(launcherType);
        }
        catch (Exception e)
        {
            // A failing Launcher start is reported and the player still goes on to read commands.
            Say("error: adding the Launcher failed: " + e);
        }
    }

    // one command; false to stop
    private static bool Run(string line)
    {
        // The command is the text up to the first space; everything after it, trimmed, is its
        // argument.
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "wait":
                int frames;
                // Negative counts are refused. "wait 0" runs no frame but still flushes.
                if (!int.TryParse(rest, NumberStyles.Integer, Inv, out frames) || frames < 0)
                {
                    Say("error: wait N (frames)");
                    return true;
                }
                Frames(frames);
                return true;
            case "mouse":
                Vector2 point;
                if (!ParsePoint(rest, out point))
                {
                    Say("error: mouse X Y");
                    return true;
                }
                PlayerHost.SetMousePosition(point.x, point.y);
                return true;
            case "click":
            case "rclick":
                Click(command == "click" ? 0 : 1, rest);
                return true;
            case "key":
                KeyCode key;
                // Enum.TryParse also accepts numbers such as "9999" that name no KeyCode, and
                // IsDefined turns those away. Names match case-insensitively.
                if (!Enum.TryParse(rest, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                {
                    Say("error: no KeyCode " + rest);
                    return true;
                }
                // The key is down for one frame and up for the next, so the game sees both a
                // key-down frame and a key-up frame.
                PlayerHost.SetKey(key, true);
                Frames(1);
                PlayerHost.SetKey(key, false);
                Frames(1);
                return true;
            case "hold":
            case "release":
                KeyCode held;
                if (!Enum.TryParse(rest, true, out held) || !Enum.IsDefined(typeof(KeyCode), held))
                {
                    Say("error: no KeyCode " + rest);
                    return true;
                }
                // A held key stays down across later commands until "release". One frame runs so
                // the change is seen.
                PlayerHost.SetKey(held, command == "hold");
                Frames(1);
                return true;
            case "type":
                // The untrimmed remainder keeps leading spaces: "type  a" types " a". Trailing
                // spaces were already cut with the line.
                PlayerHost.AddInputString(space < 0 ? string.Empty : line.Substring(space + 1));
                Frames(1);
                return true;
            case "show":
                Show();
                return true;
            case "quit":
                // Only reading stops; Main still returns 0.
                return false;
            default:
                Say("error: unknown command " + command + " (wait, mouse, click, rclick, key, hold, release, type, show, quit)");
                return true;
        }
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // A frame that throws is reported and the next frame still runs, so one failing update
            // does not end the script.
            try
            {
                PlayerHost.Frame(FrameTime);
            }
            catch (Exception e)
            {
                Say("error in frame: " + e);
            }
        }
        Console.Out.Flush();
    }

    private static void Click(int button, string target)
    {
        Vector2 point;
        // The target is either two numbers (a screen point in pixels) or an object name. If a name
        // is not found on screen there is no click; the error is already printed.
        if (!ParsePoint(target, out point))
        {
            if (!FindOnScreen(target, out point))
            {
                return;
            }
            // The point found for a name is printed so a script can switch to coordinates.
            Say("  at " + Num(point.x) + " " + Num(point.y));
        }
        // the pointer comes to the point one frame before the press, as a hand's does: objects take the press only
        // once they know they are hovered (the hover enter of the frame before)
        PlayerHost.SetMousePosition(point.x, point.y);
        Frames(1);
        PlayerHost.SetMouseButton(button, true);
        Frames(1);
        PlayerHost.SetMouseButton(button, false);
        Frames(1);
    }

    // the screen point of the active object of that name whose centre is on screen, the nearest to the camera when
    // several are (the one on the window on top)
    private static bool FindOnScreen(string name, out Vector2 point)
    {
        point = new Vector2(0f, 0f);
        Camera camera = Camera.main;
        if (camera == null)
        {
            Say("error: no main camera");
            return false;
        }
        List<GameObject> found = new List<GameObject>();
        foreach (GameObject root in PlayerHost.RootObjects())
        {
            Collect(root.transform, name, found);
        }
        float nearest = float.MaxValue;
        foreach (GameObject go in found)
        {
            // Screen x and y are pixels from the bottom-left corner, and z is the distance in
            // front of the camera. A z of 0 or less is behind it and is skipped.
            Vector3 screen = camera.WorldToScreenPoint(Centre(go));
            if (screen.x >= 0f && screen.x <= Screen.width && screen.y >= 0f && screen.y <= Screen.height && screen.z > 0f
                && screen.z < nearest)
            {
                point = new Vector2(screen.x, screen.y);
                // The smallest z wins, so of several matches the one nearest the camera is
                // clicked. Ties keep the first found.
                nearest = screen.z;
            }
        }
        if (nearest < float.MaxValue)
        {
            return true;
        }
        if (found.Count == 0)
        {
            Say("error: no active object " + name);
            return false;
        }
        // found[0] is the first match in depth-first hierarchy order. Its position is reported to
        // show where it lies.
        Vector3 first = camera.WorldToScreenPoint(Centre(found[0]));
        Say("error: " + name + " is not on screen (at " + Num(first.x) + " " + Num(first.y) + ")");
        return false;
    }

    private static void Collect(Transform t, string name, List<GameObject> into)
    {
        // An inactive object hides its whole subtree. Names must match exactly, including case.
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        if (t.gameObject.name == name)
        {
            into.Add(t.gameObject);
        }
        foreach (Transform child in t)
        {
            Collect(child, name, into);
        }
    }

    // the centre of the collider's bounds, else of the drawn mesh or text, else the position
    private static Vector3 Centre(GameObject go)
    {
        Collider collider = go.GetComponent<Collider>();
        if (collider != null && collider.enabled)
        {
            return collider.bounds.center;
        }
        MeshFilter filter = go.GetComponent<MeshFilter>();
        // Mesh bounds are local, hence TransformPoint. An empty mesh, or a mesh with no Renderer,
        // falls through to the text and then the position.
        if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertices.Length > 0 && go.GetComponent<Renderer>() != null)
        {
            return go.transform.TransformPoint(filter.sharedMesh.bounds.center);
        }
        TMPro.TMP_Text text = go.GetComponent<TMPro.TMP_Text>();
        if (text != null)
        {
            return go.transform.TransformPoint(text.bounds.center);
        }
        return go.transform.position;
    }

    // the active objects, one a line, indented by depth: name (world position) [BaseObject class] disabled "text"
    private static void Show()
    {
        foreach (GameObject root in PlayerHost.RootObjects())
        {
            Show(root.transform, 1);
        }
    }

    private static void Show(Transform t, int depth)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy)
        {
            return;
        }
        Vector3 p = t.position;
        StringBuilder sb = new StringBuilder();
        // Roots are at depth 1, so they are indented by two spaces and each level adds two more.
        sb.Append(' ', depth * 2).Append(go.name).Append(" (").Append(Num(p.x)).Append(", ").Append(Num(p.y)).Append(", ").Append(Num(p.z)).Append(')');
        foreach (Component component in go.GetComponents<Component>())
        {
            ni.game.based.BaseObject baseObject = component as ni.game.based.BaseObject;
            if (baseObject != null)
            {
                sb.Append(" [").Append(component.GetType().Name).Append(']');
                // Every BaseObject component adds its class name, so one object may list several.
                if (!baseObject.isEnabled())
                {
                    sb.Append(" disabled");
                }
            }
            string text = component is TMPro.TMP_Text ? ((TMPro.TMP_Text)component).text
                : component is UnityEngine.UI.Text ? ((UnityEngine.UI.Text)component).text : null;
            if (text != null)
            {
                // Carriage returns are dropped and line feeds written as \n, so each object stays
                // on one output line.
                sb.Append(" \"").Append(text.Replace("\r", "").Replace("\n", "\\n")).Append('"');
            }
        }
        Say(sb.ToString());
        foreach (Transform child in t)
        {
            Show(child, depth + 1);
        }
    }

    private static bool ParsePoint(string text, out Vector2 point)
    {
        point = new Vector2(0f, 0f);
        // The text must hold exactly two numbers in the invariant culture: "12.5 40" parses, "12,5
        // 40" does not.
        string[] parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        float x;
        float y;
        if (parts.Length != 2 || !float.TryParse(parts[0], NumberStyles.Float, Inv, out x) || !float.TryParse(parts[1], NumberStyles.Float, Inv, out y))
        {
            return false;
        }
        point = new Vector2(x, y);
        return true;
    }

    private static string Num(float value)
    {
        // At most two decimals, none when whole: 3 prints "3" and 12.3456 prints "12.35".
        return value.ToString("0.##", Inv);
    }

    // the player's own lines start with "> "; the game's log is printed as it comes
    private static void Say(string text)
    {
        Console.Out.WriteLine("> " + text);
        // Flushed at once so these lines stay in order with other console output.
        Console.Out.Flush();
    }

    // the repository's src/Assets/Resources, looked for above the current directory, then above the program
    private static string FindResources()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            // Each start is walked up to the file-system root. The first folder holding
            // src/Assembly-CSharp.csproj wins; null means no animations are copied.
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "Assembly-CSharp.csproj")))
                {
                    return Path.Combine(dir.FullName, "src", "Assets", "Resources");
                }
            }
        }
        return null;
    }

    // $TALTEDEX_DATA, else the user's data folder ($XDG_DATA_HOME or ~/.local/share on Linux) + Taltedex
    private static string FindDataPath()
    {
        string path = Environment.GetEnvironmentVariable("TALTEDEX_DATA");
        if (!string.IsNullOrEmpty(path))
        {
            return Path.GetFullPath(path);
        }
        // The folder may not exist yet; Main creates it.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Taltedex");
    }
}
