/*
 * Parameters view model that only supplies the gta_sa_de game name to its base.
 */
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    class ParametersViewModelGTA_SA_DE : GameParametersVM
    {
        public ParametersViewModelGTA_SA_DE(IGameInfo info) : base(GameNames.gta_sa_de.ToString())
        {
        }
    }
}
