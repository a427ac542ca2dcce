/*
 * Four members numbered 0 to 3, from SessionTime to TransactionsAmount; C# allows the trailing
 * comma.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum ShowStatsChanged
	{
		SessionTime,
		ViwersAmount,
		EventsAmount,
		TransactionsAmount,
	}
}
