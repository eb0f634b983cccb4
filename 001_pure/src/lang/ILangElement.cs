/*
 * Contract for text elements that carry a language key, expose their content and accept a restored
 * value.
 */
namespace pure.lang
{
    public interface ILangElement
    {
        bool multiLang { get; set; }
        string langContent { get; }
        string langKey { get; set; }
        void Restore(string val);
    }
}
