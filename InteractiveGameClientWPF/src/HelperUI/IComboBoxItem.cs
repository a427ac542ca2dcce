/*
 * Two separate combo-box item contracts: one has a settable name and selection plus a read-only
 * IsSeparator flag, and the other exposes a read-only StringValue.
 */
namespace InteractiveGameClientWPF.HelperUI
{
	public interface IComboBoxItem
	{
		string DisplayedName { get; set; }
		bool IsSeparator { get; }
		bool IsSelected { get; set; }
	}

	public interface IComboBoxItem_StringValue
	{
		string StringValue { get; }
	}
}
