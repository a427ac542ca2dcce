/*
 * Binds the generic parameters model to Parameters_GTA5_Modes and adds no behavior of its own.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModel_GTA5_Modes : GameParametersModel<Parameters_GTA5_Modes>
    {
    }
}
