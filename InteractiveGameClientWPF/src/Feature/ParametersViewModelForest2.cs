/*
 * Parameters view model for the forest2 game, passing that enum name to the base view model.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelForest2 : GameParametersVM
    {
        public ParametersViewModelForest2() : base(GameNames.forest2.ToString())
        {
        }
    }
}
