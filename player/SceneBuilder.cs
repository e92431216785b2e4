/*
 * Builds in code the launcher's object tree and the templates its components copy. Templates are
 * made as parentless objects: menu items, dialogs, account panels, the app entry, the empty entry,
 * the apps page and the patcher UI. Each template is handed to a component through a field. The
 * returned "Launcher" root holds the event system, menu bar, content manager, image slider,
 * account dialog host, overlays and self-patching app. Set writes fields by reflection, private
 * ones included, so each string must match a field declared on the component's type or one of its
 * base types. Button clicks are wired to methods named by string through AddPersistentListener.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using SimplePatchToolUnity;

// Builds in code what the scene and its prefabs hold in Unity.
public static class SceneBuilder
{
    public static GameObject Build()
    {
        var item = Item<MenuItem>("MenuItem", out _);
        var info = Item<InfoMenuItem>("InfoMenuItem", out var im);
        // The subtitle is added after Item has made the Title child, so it comes second among the
        // children.
        Set(im, "subtitle", Text(info.transform, "Subtitle", ""));
        var check = Item<ToggleMenuItem>("ToggleMenuItem", out var tm);
        Set(tm, "checkbox", Box(Add<Checkbox>("Checkbox", check.transform)));

        var confirm = Dialog<ConfirmDialog>("Confirm", "Yes", out var cd);
        Set(cd, "RejectButton", Btn(confirm.transform, "Reject", "No", null, null));
        var cont = Dialog<ContinueDialog>("Continue", "OK", out _);

        var email = Panel<EmailPanel>("Email", "Log In", out var ep);
        var t = email.transform;
        Set(ep, "emailInput", Add<TMP_InputField>("Email", t));
        Set(ep, "SubmitButton", Btn(t, "Submit", "Submit", ep, "Submit"));
        // Lbl reads the "Label" child that Btn created for "Sign Up", so SwitchText is that text
        // object.
        Set(ep, "SwitchText", Lbl(Btn(t, "Switch", "Sign Up", ep, "Switch")));

        var forgot = Panel<ForgotPanel>("Forgot", "Forgot Password", out var fp);
        t = forgot.transform;
        Set(fp, "emailInput", Add<TMP_InputField>("Email", t));
        Set(fp, "SubmitButton", Btn(t, "Submit", "Send Link", fp, "Submit"));
        Btn(t, "Back", "Back", fp, "Back");

        var pass = Panel<PasswordPanel>("Password", "Enter Password", out var pp);
        t = pass.transform;
        var pi = Add<TMP_InputField>("Password", t);
        // A password input type makes Commands' show print asterisks instead of the value.
        pi.inputType = TMP_InputField.InputType.Password;
        Set(pp, "passInput", pi);
        var rb = Btn(t, "RememberMe", "Remember Me", null, null);
        // This object carries both a Button and a Checkbox. Commands' click prefers the Button,
        // and its onClick calls Toggle, so a click still flips the box.
        var rc = Box(rb.gameObject.AddComponent<Checkbox>());
        rb.onClick.AddPersistentListener(rc, "Toggle");
        Set(pp, "RememberMe", rc);
        Set(pp, "SubmitButton", Btn(t, "Submit", "Log In", pp, "Submit"));
        Btn(t, "Back", "Back", pp, "Back");
        Btn(t, "Forgot", "Forgot Password?", pp, "ForgotPassword");
        Btn(t, "ShowPassword", "Show", pp, "ToggleShowPass");
        Set(pp, "ForgotPrefab", forgot);

        var org = Panel<OrganizationPanel>("Organization", "Select Organization", out var op);
        Set(op, "OrgDrop", Drop(org.transform, "Organization"));
        Set(op, "SubmitButton", Btn(org.transform, "Submit", "Next", op, "Submit"));
        Btn(org.transform, "Back", "Back", op, "Back");
        var role = Panel<RolePanel>("Role", "Select Role", out var rp);
        Set(rp, "RoleDrop", Drop(role.transform, "Role"));
        Set(rp, "SubmitButton", Btn(role.transform, "Submit", "Next", rp, "Submit"));
        Btn(role.transform, "Back", "Back", rp, "Back");
        // These fields link the panels: the email panel leads to the organization panel, then to
        // the role panel. The role panel points back to the organization panel and on to the email
        // panel.
        Set(ep, "orgPanel", org);
        Set(op, "NextPanel", role);
        Set(rp, "PreviousPanel", org);
        Set(rp, "NextPanel", email);

        var app = Obj("App", null);
        var a = app.AddComponent<App>();
        t = app.transform;
        Set(a, "Logo", Add<Image>("Logo", t));
        var ip = Add<Image>("InProgress", t);
        Text(ip.transform, "Label", "Installing...");
        // Starts inactive, so show and Find skip it and its label until something activates it.
        ip.gameObject.SetActive(false);
        Set(a, "InProgress", ip);
        Set(a, "TempIcon", new Sprite());
        Set(a, "Title", Text(t, "Title", ""));
        Set(a, "Description", Text(t, "Description", ""));
        // An empty label still creates a Label child, which Lbl needs on the next lines. A null
        // label, as on Option, creates none.
        var tb = Btn(t, "Trigger", "", null, null);
        Set(a, "TriggerButton", tb);
        Set(a, "ButtonTitle", Lbl(tb));
        Set(a, "OptionButton", Btn(t, "Option", null, a, "Dropdown"));

        var empty = Obj("Empty", null);
        Set(empty.AddComponent<EmptyItem>(), "TextBox", Text(empty.transform, "Text", ""));

        var apps = Obj("Apps", null);
        var s = apps.AddComponent<Apps>();
        t = apps.transform;
        Set(s, "AppPrefab", app);
        Set(s, "EmptyPrefab", empty);
        Set(s, "Icon", new Sprite());
        // Each name yields one tab. For "Installed": a tab named "Installed" labelled "Installed
        // Apps", a click wired to ShowInstalledApps, and the fields InstalledTab and
        // InstalledText.
        foreach (var n in new[] { "Installed", "Available" })
        {
            var tab = Tab(t, n, n + " Apps");
            tab.gameObject.AddComponent<Button>().onClick.AddPersistentListener(s, "Show" + n + "Apps");
            Set(s, n + "Tab", tab);
            Set(s, n + "Text", Lbl(tab));
        }
        var au = Add<AnimatedCheckbox>("AutoUpdate", t);
        Set(au, "Background", Add<Image>("Background", au.transform));
        Set(au, "Foreground", Add<Image>("Foreground", au.transform));
        // Box accepts this AnimatedCheckbox, so Checkmark is found by Set climbing to the base
        // type that declares it.
        Box(au);
        Set(au, "Label", Text(au.transform, "Label", "Off"));
        Set(au, "EndBackground", new Color(0.07f, 0.65f, 0.98f));
        Set(au, "EndForeground", new Color(1, 1, 1));
        Set(au, "EndCheckColor", new Color(0.07f, 0.65f, 0.98f));
        Set(au, "EndCheckPos", new Vector3(20, 0, 0));
        au.gameObject.AddComponent<Button>().onClick.AddPersistentListener(au, "Toggle");
        Set(s, "AppUpdateSwitch", au);
        Set(s, "CurrentStack", Obj("Stack", t).transform);

        var root = Obj("Launcher", null);
        var r = root.transform;
        var es = Obj("EventSystem", r);
        // Commands reads EventSystem.current for the "*" selection mark and when it builds
        // dropdown clicks.
        es.AddComponent<EventSystem>();
        es.AddComponent<EventSystemNavigation>();
        Obj("AWSPreInitializer", r).AddComponent<AWSPreInitializer>();

        var mb = Add<MenuBarManager>("MenuBar", r);
        t = mb.transform;
        Set(mb, "appButton", Tab(t, "Apps", "Apps"));
        Set(mb, "cloudButton", Tab(t, "Cloud", "Cloud"));
        Set(mb, "tutorialsButton", Tab(t, "Tutorials", "Tutorials"));
        Set(mb, "newsButton", Tab(t, "News", "News"));
        Set(mb, "SettingsButton", Btn(t, "Settings", null, mb, "ShowSettings").gameObject);
        Set(mb, "AlertButton", Btn(t, "Alert", null, null, null).gameObject);
        // Every menu bar button starts inactive, so none shows or can be clicked until something
        // activates it.
        foreach (Transform c in t)
        {
            c.gameObject.SetActive(false);
        }
        Set(mb, "infoPrefab", info);
        Set(mb, "checkPrefab", check);

        var cm = Add<ContentManager>("ContentManager", r);
        Set(cm, "AppsPrefab", apps);
        Set(cm, "ContentWindow", Obj("ContentWindow", cm.transform).transform);

        var sl = Add<ImageSlider>("ImageSlider", r);
        t = sl.transform;
        Set(sl, "SliderImage", Add<Image>("Slide", t));
        Set(sl, "SliderTitle", Text(t, "SlideTitle", ""));
        // Three sprites and three captions, one pair per slide at the same index.
        Set(sl, "Slides", new List<Sprite> { new Sprite(), new Sprite(), new Sprite() });
        Set(sl, "SlideText", new List<string> { "Welcome", "Install your apps in one click", "Keep your apps up to date" });
        var dot = Add<Image>("Dot", t);
        dot.gameObject.AddComponent<Button>();
        Set(sl, "StartEllipse", dot.transform);
        var dp = Obj("Dot", null);
        dp.AddComponent<Image>();
        dp.AddComponent<Button>();
        // The dot template has no parent; StartEllipse is the one dot already placed under the
        // slider.
        Set(sl, "EllipsePrefab", dp);
        Set(sl, "LitColor", new Color(1, 1, 1));
        Set(sl, "UnlitColor", new Color(0.5f, 0.5f, 0.5f));
        Set(sl, "AutoChangeTime", 15f);

        var ic = Add<iDManagerController>("iDManager", r);
        var content = Obj("Content", ic.transform).transform;
        var dlg = (RectTransform)Obj("Dialog", content).transform;
        dlg.sizeDelta = new Vector2(480, 560);
        // The dialog container starts hidden, 480 by 560.
        dlg.gameObject.SetActive(false);
        Set(ic, "Content", content);
        Set(ic, "Dialog", dlg);
        Set(ic, "ConfirmPrefab", confirm);
        Set(ic, "ContinuePrefab", cont);
        Set(ic, "EmailPrefab", email);
        Set(ic, "PasswordPrefab", pass);

        var om = Add<OverlayManager>("OverlayManager", r);
        var dm = Add<DropMenu>("DropMenu", om.transform);
        // The drop menu starts inactive; its items come from the MenuItem template made at the
        // top.
        dm.gameObject.SetActive(false);
        Set(dm, "itemPrefab", item);
        Set(om, "_menu", dm);
        var lo = Add<LoadingOverlay>("LoadingOverlay", om.transform);
        Set(lo, "RaycastBlocker", Add<Image>("Blocker", lo.transform));
        var box = Obj("Container", lo.transform).transform;
        Text(box, "Status", "Checking for updates...");
        Set(lo, "ContentContainer", box);
        Set(om, "_loading", lo);

        var sp = Add<SelfPatchingApp>("SelfPatchingApp", r);
        // Read from the environment; the field is null when VERSION_INFO_URL is unset.
        Set(sp, "versionInfoURL", System.Environment.GetEnvironmentVariable("VERSION_INFO_URL"));
        Set(sp, "updatePanel", Obj("UpdatePanel", sp.transform));
        var pu = Add<PatcherUI>("PatcherUI", null);
        Set(pu, "status", Text(pu.transform, "Status", ""));
        Set(sp, "patcherUiPrefab", pu);
        return root;
    }

    /// <summary>
    /// Starts at the object's own type and climbs through base types until one declares the field.
    /// For Set(au, "Checkmark", …) it climbs from AnimatedCheckbox to the type that declares
    /// Checkmark. If no type declares the field, the loop reaches null and throws.
    /// </summary>
    static void Set(object o, string field, object value)
    {
        var f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var t = o.GetType();
        while (t.GetField(field, f) == null)
        {
            t = t.BaseType;
        }
        t.GetField(field, f).SetValue(o, value);
    }

    /// <summary>
    /// With a null parent the object stays parentless.
    /// </summary>
    static GameObject Obj(string name, Transform parent)
    {
        var g = new GameObject(name);
        if (parent != null)
        {
            g.transform.SetParent(parent);
        }
        return g;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// The text is white with the given alpha. Panels pass 0 for their error text, which Commands'
    /// show then leaves out.
    /// </summary>
    static TextMeshProUGUI Text(Transform parent, string name, string text, float alpha = 1)
    {
        var t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        t.color = new Color(1, 1, 1, alpha);
        return t;
    }

    static TextMeshProUGUI Lbl(Component c)
    {
        // The component must have a direct child named "Label" with a TextMeshProUGUI; otherwise
        // the call throws.
        return c.transform.Find("Label").GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// A null label makes no Label child and a null target adds no click listener, so either part
    /// can be left out.
    /// </summary>
    static Button Btn(Transform parent, string name, string label, Object target, string method)
    {
        var b = Add<Button>(name, parent);
        if (label != null)
        {
            Text(b.transform, "Label", label);
        }
        if (target != null)
        {
            b.onClick.AddPersistentListener(target, method);
        }
        return b;
    }

    static TabButton Tab(Transform parent, string name, string label)
    {
        var t = Add<TabButton>(name, parent);
        Set(t, "Tab", Add<Image>("Tab", t.transform));
        Text(t.transform, "Label", label);
        return t;
    }

    static Checkbox Box(Checkbox c)
    {
        Set(c, "Checkmark", Add<Image>("Checkmark", c.transform));
        return c;
    }

    /// <summary>
    /// The Button sits on the same object as the item and calls its ButtonTrigger.
    /// </summary>
    static GameObject Item<T>(string name, out T m) where T : MenuItem
    {
        var g = Obj(name, null);
        m = g.AddComponent<T>();
        var b = g.AddComponent<Button>();
        b.onClick.AddPersistentListener(m, "ButtonTrigger");
        Set(m, "btn", b);
        Set(m, "title", Text(g.transform, "Title", ""));
        return g;
    }

    static GameObject Dialog<T>(string name, string ok, out T d) where T : Component
    {
        var g = Obj(name, null);
        d = g.AddComponent<T>();
        Set(d, "PanelTitle", Text(g.transform, "Title", ""));
        Set(d, "BodyText", Text(g.transform, "Body", ""));
        // Only the ok label is set here; no listener is added to the confirm button.
        Set(d, "ConfirmButton", Btn(g.transform, "Confirm", ok, null, null));
        return g;
    }

    static GameObject Panel<T>(string name, string title, out T p) where T : Component
    {
        var g = Obj(name, null);
        p = g.AddComponent<T>();
        Set(p, "PanelTitle", Text(g.transform, "Title", title));
        // The error text starts with alpha 0, so it stays invisible and unlisted until its colour
        // changes.
        Set(p, "ErrorText", Text(g.transform, "Error", "", 0));
        return g;
    }

    static DropDownNav Drop(Transform parent, string name)
    {
        var d = Add<DropDownNav>(name, parent);
        d.captionText = Text(d.transform, "Label", "");
        var tp = (RectTransform)Obj("Template", d.transform).transform;
        tp.sizeDelta = new Vector2(200, 120);
        // Nests Template, Viewport, Content and Item in that order. The template is deactivated
        // and handed to the dropdown along with a caption Label.
        var it = Obj("Item", Obj("Content", Obj("Viewport", tp).transform).transform);
        ((RectTransform)it.transform).sizeDelta = new Vector2(200, 60);
        tp.gameObject.SetActive(false);
        d.template = tp;
        return d;
    }
}
