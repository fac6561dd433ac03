// Stand-in only (no NGUI counterpart): what NGUI's input would do for the console player's click/type/select/show.
using System.Globalization;
using UnityEngine;

internal static class NGUIConsole
{
    // A component of type T on the object, without the stand-in's add-when-missing rule of GetComponent.
    internal static T Peek<T>(GameObject go) where T : Component
    {
        return (T)go.Existing(typeof(T));
    }

    static bool Disabled(GameObject go)
    {
        UIButton button = Peek<UIButton>(go);
        Collider collider = Peek<Collider>(go);
        Collider2D collider2D = Peek<Collider2D>(go);
        return (button != null && !button.isEnabled) || (collider != null && !collider.enabled)
            || (collider2D != null && !collider2D.enabled);
    }

    // NGUI sends OnClick to the clicked collider's object: UIEventListener, UIButton, UIToggle and game scripts get it.
    // A mouse press on an object with a 2D collider first sends it OnMouseDown, as Unity does.
    public static string Click(GameObject go)
    {
        if (!go.activeInHierarchy) return "inactive";
        if (Disabled(go)) return "disabled";
        if (Peek<Collider2D>(go) != null) go.SendMessage("OnMouseDown");
        go.SendMessage("OnClick");
        return null;
    }

    public static string Type(GameObject go, string text)
    {
        UIInput input = Peek<UIInput>(go);
        if (input == null) return "no UIInput";
        input.value = text;
        return null;
    }

    public static string Select(GameObject go, string value)
    {
        UIPopupList popup = Peek<UIPopupList>(go);
        if (popup != null)
        {
            popup.value = value;
            return null;
        }
        UISlider slider = Peek<UISlider>(go);
        if (slider != null)
        {
            slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            return null;
        }
        UIToggle toggle = Peek<UIToggle>(go);
        if (toggle == null) return "no UIPopupList, UISlider or UIToggle";
        string v = value.ToLowerInvariant();
        toggle.value = v == "true" || v == "on" || v == "1";
        return null;
    }

    public static string Describe(GameObject go)
    {
        string s = "";
        UILabel label = Peek<UILabel>(go);
        if (label != null) s += " label=" + Quote(label.text);
        UISprite sprite = Peek<UISprite>(go);
        if (sprite != null && sprite.spriteName != "") s += " sprite=" + sprite.spriteName;
        UITexture texture = Peek<UITexture>(go);
        if (texture != null && texture.mainTexture != null) s += " texture";
        UIInput input = Peek<UIInput>(go);
        if (input != null) s += " input=" + Quote(input.value);
        UIToggle toggle = Peek<UIToggle>(go);
        if (toggle != null) s += toggle.value ? " toggle=on" : " toggle=off";
        UISlider slider = Peek<UISlider>(go);
        if (slider != null) s += " slider=" + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
        UIPopupList popup = Peek<UIPopupList>(go);
        if (popup != null) s += " popup=" + Quote(popup.value);
        if (Disabled(go)) s += " disabled";
        return s.TrimStart();
    }

    static string Quote(string text)
    {
        return "\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"";
    }
}
