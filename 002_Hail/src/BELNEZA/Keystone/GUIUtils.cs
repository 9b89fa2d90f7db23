/*
 * Immediate-mode GUI helpers built on Unity's GUILayout: label rows, indented blocks, colour and
 * font changes, and solid-colour textures. Several helpers open a layout group and rely on a
 * matching closing call, so BeginHorizontalIndent must be followed by EndHorizontalIndent, and
 * BeginBackgroundColor by EndBackgroundColor, within the same GUI pass. Background textures are
 * cached in a static dictionary keyed by colour and shared by every caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Keystone
{
    public static class GUIUtils
    {
        public static bool DrawItemList<T>(List<T> l, string titleLabel, string addItemLabel, string emptyListLabel = "Empty", bool reorder = false) where T : class, IRenderable, new()
        {
            return false;
        }

        /// <summary>
        /// Draws one horizontal row with the close button before the item name and returns what
        /// CloseButton reported, so the caller decides whether to remove the item.
        /// </summary>
        public static bool Item(string itemName)
        {
            bool remove = false;
            GUILayout.BeginHorizontal();
            if (CloseButton())
            {
                remove = true;
            }
            GUILayout.Label(itemName);
            GUILayout.EndHorizontal();
            return remove;
        }

        public static void DrawHorizontalLabelPair(string label, float text, int labelWidth = 200, int textWidth = 400, int height = 20)
        {
            // Formats the number with float.ToString, which follows the current culture, then
            // reuses the string overload.
            DrawHorizontalLabelPair(label, text.ToString(), labelWidth, textWidth, height);
        }

        public static void DrawHorizontalLabelPair(string label, string text, int labelWidth = 200, int textWidth = 400, int height = 20)
        {
            // Both labels get fixed widths and height, so rows drawn with the same values line up
            // as columns.
            GUILayout.BeginHorizontal();

            GUILayout.Label(label, GUILayout.Width(labelWidth), GUILayout.Height(height));
            GUILayout.Label(text, GUILayout.Width(textWidth), GUILayout.Height(height));

            GUILayout.EndHorizontal();
        }

        public static bool CloseButton(bool useConfirmation = true)
        {
            return false;
        }

        public static bool EditorDrawToggle(string label, bool v, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            return v;
        }

        public static void SetColor(Color c)
        {
            GUI.color = c;
        }

        /// <summary>
        /// Opens a horizontal group, pushes the content right by px pixels, then opens a vertical
        /// group inside it; EndHorizontalIndent closes the two groups in reverse order.
        /// </summary>
        public static void BeginHorizontalIndent(int px = 15)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(px);
            GUILayout.BeginVertical();
        }

        public static void EndHorizontalIndent()
        {
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        public static void LayoutLabel(string label, int fontSize = 12, Color? color = null)
        {
            // The skin's label font size is shared by every label drawn afterwards, so the old
            // size is saved and put back after this label.
            var origSize = GUI.skin.label.fontSize;
            if (GUI.skin.label.fontSize != fontSize)
                GUI.skin.label.fontSize = fontSize;

            // A null colour means white; afterwards GUI.color is reset to white rather than to
            // whatever colour was in force before the call.
            GUI.color = color != null ? (Color)color : Color.white;
            GUILayout.Label(label);
            GUI.color = Color.white;

            if (GUI.skin.label.fontSize != origSize)
                GUI.skin.label.fontSize = origSize;
        }

        public static Texture2D MakeTexture(int width, int height, Color col)
        {
            // One entry per pixel; for example, 4x2 gives eight entries, all set to col.
            var pix = new Color[width * height];

            for (int i = 0; i < pix.Length; i++)
                pix[i] = col;

            var result = new Texture2D(width, height);
            result.SetPixels(pix);
            // Apply uploads the pixel changes to the GPU; without it the texture would not show
            // the new colour.
            result.Apply();
            return result;
        }

        public static void SaveButton(GameObject go, string text = "SAVE")
        {

        }

        /// <summary>
        /// Cache of 1x1 background textures, one per colour, so BeginBackgroundColor does not
        /// allocate a new texture on every GUI pass.
        /// </summary>
        private static readonly Dictionary<Color, Texture2D> bgTextures = new Dictionary<Color, Texture2D>();

        /// <summary>
        /// Reuses one 1x1 texture per colour; must be closed with EndBackgroundColor.
        /// </summary>
        public static void BeginBackgroundColor(Color color)
        {
            Texture2D bg;
            // The bg == null test uses Unity's overloaded null check, so a cached texture that has
            // since been destroyed is rebuilt and replaces the stale entry.
            if (!bgTextures.TryGetValue(color, out bg) || bg == null)
            {
                bg = MakeTex(color);
                bgTextures[color] = bg;
            }
            // A new style copied from the skin's box style is built on each call; only its normal
            // background is swapped for the cached texture.
            GUILayout.BeginVertical(new GUIStyle("box") { normal = { background = bg } });
        }

        public static void EndBackgroundColor()
        {
            GUILayout.EndVertical();
        }

        private static Texture2D MakeTex(Color col)
        {
            Color[] pix = new Color[] { col };

            Texture2D result = new Texture2D(1, 1);
            result.SetPixels(pix);
            result.Apply();

            return result;
        }
    }
}
