// Stand-in for Unity's UI package (UnityEngine.UI): the label text that src/ sets and hides.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; }
    }
}
