// Stand-in for UnityEngine.GUI (engine immediate-mode GUI): nothing is drawn and no one types, so a text area gives back the text it shows.
namespace UnityEngine
{
    public class GUI
    {
        /// <summary>Shows an editable text area and returns its text after this frame's edits; here there are none.</summary>
        public static string TextArea(Rect position, string text)
        {
            return text;
        }
    }
}
