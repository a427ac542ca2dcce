/*
 * Parameters view model for RL2 that adds nothing to GameParametersVM beyond passing the game
 * name.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.Pages.Settings;

namespace InteractiveGameClientWPF.Feature;
public class ParametersViewModelRL2(): GameParametersVM(GameNames.rl2.ToString())
{

}
