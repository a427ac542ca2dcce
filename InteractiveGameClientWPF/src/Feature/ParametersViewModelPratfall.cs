using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelPratfall : GameParametersVM
    {
        public ParametersViewModelPratfall(IGameInfo info) : base(GameNames.pratfall.ToString())
        {
        }
    }
}
