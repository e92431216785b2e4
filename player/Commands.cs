/*
 * Runs the typed commands of the start program against the scene that SceneHost holds. Execute
 * splits each line into a command word and its argument, then drives frames, presses keys or acts
 * on controls. The click, type and select commands find their target with Find, which walks
 * SceneHost.Roots depth first through active objects and matches either an object's name or its
 * button label text. Show prints an indented tree of the active objects, with each control's kind
 * and value, and marks the selected object with "*". One shared set of label texts stops a
 * dropdown caption or a button label from being printed a second time as plain text. Execute
 * returns false only for "quit".
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

// The typed commands of the start program, and `show`.
public static class Commands
{
    /// <summary>
    /// Milliseconds slept after each frame, so about 60 frames a second; Program's loop uses the
    /// same pause.
    /// </summary>
    public static int FrameSleepMs = 16;

    public static bool Execute(string line, TextWriter output)
    {
        // Splits at the first space only, so "type Email a b" gives the command "type" and the
        // argument "Email a b".
        var p = line.Trim().Split(' ', 2);
        var a = p.Length > 1 ? p[1].Trim() : "";
        switch (p[0])
        {
            // A blank line does nothing and still returns true, so the loop goes on.
            case "":
                break;
            case "quit":
                return false;
            case "show":
                output.Write(Show());
                break;
            case "wait":
                // The seconds are parsed with the invariant culture, so "0.5" reads the same in
                // every locale. Frames keep running until Time.time reaches the end time.
                var end = Time.time + float.Parse(a, CultureInfo.InvariantCulture);
                while (Time.time < end)
                {
                    SceneHost.Frame();
                    Thread.Sleep(FrameSleepMs);
                }
                break;
            case "key":
                // The argument must be a KeyCode member name such as "Return"; any other text
                // makes Enum.Parse throw.
                SceneHost.PressKey(System.Enum.Parse<KeyCode>(a));
                SceneHost.Frame();
                break;
            case "click":
                // Only objects with a Button, a TMP_Dropdown or a Checkbox can be clicked. When an
                // object has more than one, the Button is used first, then the dropdown, then the
                // checkbox.
                var g = Find(a, output, x => x.GetComponent<Button>() || x.GetComponent<TMP_Dropdown>() || x.GetComponent<Checkbox>());
                if (g)
                {
                    try
                    {
                        var b = g.GetComponent<Button>();
                        var d = g.GetComponent<TMP_Dropdown>();
                        if (b)
                        {
                            // Select comes before Invoke, so the EventSystem's selection (shown as
                            // "*") moves to the button before its handlers run.
                            b.Select();
                            b.onClick.Invoke();
                        }
                        else if (d)
                        {
                            d.OnPointerClick(new PointerEventData(EventSystem.current));
                        }
                        else
                        {
                            g.GetComponent<Checkbox>().Toggle();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // An exception from a handler is logged with its innermost cause, and the
                        // command loop goes on.
                        Debug.LogError(e.GetBaseException());
                    }
                }
                break;
            case "type":
                // The first word names the field and the rest is its text: "type Email a b" sets
                // the field "Email" to "a b". With no text, the field is cleared.
                var w = a.Split(' ', 2);
                var i = Find(w[0], output, x => x.GetComponent<TMP_InputField>());
                if (i)
                {
                    i.GetComponent<TMP_InputField>().text = w.Length > 1 ? w[1] : "";
                }
                break;
            case "select":
                // Splits at the last space, so a name may contain spaces: "select My Org 1" picks
                // option 1 of "My Org".
                var k = a.LastIndexOf(' ');
                var s = Find(a.Substring(0, k + 1).Trim(), output, x => x.GetComponent<TMP_Dropdown>());
                if (s)
                {
                    var dd = s.GetComponent<TMP_Dropdown>();
                    dd.value = int.Parse(a.Substring(k + 1));
                    // Closes the option list, in case a click left it open.
                    dd.Hide();
                }
                break;
            default:
                output.WriteLine("unknown command: " + p[0]);
                break;
        }
        return true;
    }

    public static string Show()
    {
        var sb = new StringBuilder();
        var used = new HashSet<TextMeshProUGUI>();
        foreach (var r in SceneHost.Roots)
        {
            // The set of used labels is shared by every root, so suppressing a label holds across
            // the whole tree.
            Show(r.transform, 0, sb, used);
        }
        return sb.ToString();
    }

    /// <summary>
    /// An inactive object hides its whole subtree. Children are rendered into their own buffer
    /// first, so an object without a line of its own is printed by name only when some descendant
    /// printed something. Each depth level indents by two spaces.
    /// </summary>
    static void Show(Transform t, int depth, StringBuilder sb, HashSet<TextMeshProUGUI> used)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        var line = Line(t, used);
        var sub = new StringBuilder();
        foreach (Transform c in t)
        {
            Show(c, depth + 1, sub, used);
        }
        if (line != null || sub.Length > 0)
        {
            sb.Append(' ', 2 * depth).AppendLine(line ?? Name(t)).Append(sub);
        }
    }

    static string Name(Transform t)
    {
        var es = EventSystem.current;
        // The null check on the EventSystem lets this run when no EventSystem exists; in that case
        // nothing is marked.
        return t.gameObject.name + (es && es.currentSelectedGameObject == t.gameObject ? "*" : "");
    }

    /// <summary>
    /// Kinds are tried in order: input, checkbox, dropdown, button, then plain text. The first
    /// match wins. This method runs on a parent before its children, so a label added to used here
    /// is skipped when its own object comes up later.
    /// </summary>
    static string Line(Transform t, HashSet<TextMeshProUGUI> used)
    {
        var n = Name(t);
        var i = t.GetComponent<TMP_InputField>();
        if (i)
        {
            var v = i.text ?? "";
            var pw = i.inputType == TMP_InputField.InputType.Password;
            // A password field shows one '*' per character, so "abc" prints as "***" (password).
            return n + " [input]: \"" + (pw ? new string('*', v.Length) + "\" (password)" : v + "\"");
        }
        var c = t.GetComponent<Checkbox>();
        if (c)
        {
            return n + (c.isChecked ? " [toggle on]" : " [toggle off]");
        }
        var d = t.GetComponent<TMP_Dropdown>();
        if (d)
        {
            used.Add(d.captionText);
            return n + " [dropdown] \"" + d.captionText.text + "\"";
        }
        if (t.GetComponent<Button>())
        {
            var l = Label(t);
            used.Add(l);
            return n + " [button]" + (l ? " \"" + l.text + "\"" : "");
        }
        var x = t.GetComponent<TextMeshProUGUI>();
        // Plain text is listed only when it is not a used label, is not empty and has alpha above
        // zero. This hides the panels' error texts, which start with alpha 0.
        return x && !used.Contains(x) && !string.IsNullOrEmpty(x.text) && x.color.a > 0 ? n + ": \"" + x.text + "\"" : null;
    }

    /// <summary>
    /// Takes the object's own non-empty text first. Otherwise it returns the first active
    /// descendant, depth first, that has non-empty text. It returns null when there is none.
    /// </summary>
    static TextMeshProUGUI Label(Transform t)
    {
        var x = t.GetComponent<TextMeshProUGUI>();
        if (x && !string.IsNullOrEmpty(x.text))
        {
            return x;
        }
        foreach (Transform c in t)
        {
            if (c.gameObject.activeSelf && (x = Label(c)))
            {
                return x;
            }
        }
        return null;
    }

    static GameObject Find(string name, TextWriter output, System.Func<GameObject, bool> ok)
    {
        foreach (var r in SceneHost.Roots)
        {
            var g = Find(r.transform, name, ok);
            if (g)
            {
                return g;
            }
        }
        // Prints the miss and returns null, so the caller skips its action.
        output.WriteLine("not found: " + name);
        return null;
    }

    static GameObject Find(Transform t, string name, System.Func<GameObject, bool> ok)
    {
        var g = t.gameObject;
        if (!g.activeSelf)
        {
            return null;
        }
        // Matches by object name or by label text. "click Sign Up" finds the button named "Switch"
        // because its label reads "Sign Up". Objects that fail the filter are still searched for
        // matching children.
        if (ok(g) && (g.name == name || Label(t)?.text == name))
        {
            return g;
        }
        foreach (Transform c in t)
        {
            var f = Find(c, name, ok);
            if (f)
            {
                return f;
            }
        }
        return null;
    }
}
