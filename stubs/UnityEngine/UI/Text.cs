// Stand-in for UnityEngine.UI.Text (engine UI text label): holds its string, font, size, alignment and best-fit settings; no glyphs are laid out.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        readonly TextGenerator m_TextCache = new TextGenerator();

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;

        protected Text() { }

        /// <summary>The string shown; setting null stores the empty string.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (value == null) value = string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }

        /// <summary>The generator that lays out the text for drawing; here it never runs, so it reports nothing generated.</summary>
        public TextGenerator cachedTextGenerator { get { return m_TextCache; } }
    }
}
