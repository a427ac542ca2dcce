/*
 * Defines a hook that takes a text and a language key and returns a processed text.
 */
namespace InteractiveGTA5.Events
{
    using ModHelper.Interfaces;

    public interface IPostProcessText
    {
		string PostProcessText(string text, string langKey);
    }
}
