/*
 * The two languages; their names serve as the language strings in lookups.
 */
namespace ModHelper
{
	public enum Languages { ru, en }
}
