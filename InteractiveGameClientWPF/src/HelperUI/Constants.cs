namespace InteractiveGameClientWPF.HelperUI
{
    /// <summary>
    /// Shared constant values of the app.
    /// </summary>
    public static class Constants
    {
    }
}
