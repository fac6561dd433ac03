// Stand-in for NGUI's UIWidget, UILabel, UISprite and UITexture: widgets that only hold their values (nothing is drawn).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color { get; set; } = Color.white;
    public int width { get; set; } = 100;
    public int height { get; set; } = 100;
    public Pivot pivot { get; set; } = Pivot.Center;
    public Vector2 localSize { get { return new Vector2(width, height); } }
}

public class UILabel : UIWidget
{
    string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get; set; } = 16;
    /// <summary>
    /// This always equals fontSize. NGUI's finalFontSize also reflects shrink-to-fit overflow and
    /// the label's scale.
    /// </summary>
    public int finalFontSize { get { return fontSize; } }
    public Color gradientBottom { get; set; } = Color.white;

    // Approximation: every character is one font size wide; text wraps at the widget's width.
    public Vector2 printedSize
    {
        get
        {
            // Only the [rrggbb] and [-] codes are stripped. NGUI also drops tags such as [b] and
            // [url=...].
            string plain = System.Text.RegularExpressions.Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "");
            if (plain.Length == 0) return new Vector2(0, 0);
            int perLine = System.Math.Max(1, width / fontSize), lines = 0, longest = 0;
            foreach (string line in plain.Split('\n'))
            {
                lines += System.Math.Max(1, (line.Length + perLine - 1) / perLine);
                longest = System.Math.Max(longest, System.Math.Min(line.Length, perLine));
            }
            return new Vector2(longest * fontSize, lines * fontSize);
        }
    }
}

public class UISprite : UIWidget
{
    public string spriteName { get; set; } = "";
}

public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }
}
