/*
 * Empty abstract base that game parameter types derive from.
 */
namespace InteractiveGameClientWPF.Feature
{
    public abstract class GameParametersBase
    {
        protected GameParametersBase() { }
    }
}
