/*
 * Parameters view model for gta_sa that adds no settings to its base class.
 */
using HelperIO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelGTASA : GameParametersVM
    {
        public ParametersViewModelGTASA() : base(GameNames.gta_sa.ToString())
        {
        }
    }
}
