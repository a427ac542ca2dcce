/*
 * Contract for an action that runs asynchronously and reports success.
 */
using System.Threading.Tasks;

namespace MacrosUtility.Interfaces;

public interface IKeyAction
{
	Task<bool> Execute();
}
