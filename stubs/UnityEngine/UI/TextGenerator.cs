// Stand-in for UnityEngine.TextGenerator (engine text layout cache): reports the results of the last layout; no layout is done here, so it reports none.
namespace UnityEngine
{
    public sealed class TextGenerator
    {
        public TextGenerator() { }

        /// <summary>The font size that best fit chose at the last layout; 0 while nothing has been laid out.</summary>
        public int fontSizeUsedForBestFit { get; private set; }
    }
}
