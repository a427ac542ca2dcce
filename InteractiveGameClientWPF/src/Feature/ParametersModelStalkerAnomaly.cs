namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// The mod reads its settings.data as JSON, so the generic model is enough here.
    /// </summary>
    public class ParametersModelStalkerAnomaly : GameParametersModel<ParametersStalkerAnomaly>
    {
    }
}
