// Stand-in for the Unity engine: fonts with a plain glyph metrics table (no glyph images).
namespace UnityEngine
{
    public enum FontStyle { Normal }

    public struct CharacterInfo
    {
        public int advance, minX, maxX, minY, maxY;
        public Vector2 uvBottomLeft, uvBottomRight, uvTopLeft, uvTopRight;
    }

    public class Font : Object
    {
        public Material material { get; set; }
        public int fontSize { get; private set; }
        public int ascent { get { return Mathf.RoundToInt(fontSize * 0.8f); } }
        public int lineHeight { get { return Mathf.RoundToInt(fontSize * 1.2f); } }

        public Font(string name)
        {
            this.name = name;
            fontSize = 60;
            material = new Material(Shader.Find("GUI/Text Shader")) { name = name };
        }

        /// <summary>
        /// Here every character that is not a control character gets the same box, sized by a fixed
        /// ratio of the size, and the result is true. Unity's Font returns false for a character
        /// that has not yet been rendered into its texture, for example by
        /// RequestCharactersInTexture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = new CharacterInfo();
            if (char.IsControl(ch))
                return false;
            if (size <= 0)
                size = fontSize;
            info.advance = Mathf.RoundToInt(size * 0.6f);
            if (!char.IsWhiteSpace(ch))
            {
                info.maxX = Mathf.RoundToInt(size * 0.55f);
                info.maxY = Mathf.RoundToInt(size * 0.7f);
            }
            info.uvBottomRight = new Vector2(1f, 0f);
            info.uvTopLeft = new Vector2(0f, 1f);
            info.uvTopRight = new Vector2(1f, 1f);
            return true;
        }
    }
}
