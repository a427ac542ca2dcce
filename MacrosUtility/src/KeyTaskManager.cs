namespace MacrosUtility
{
    /// <summary>
    /// Holder of key tasks; the client only creates it.
    /// </summary>
    public class KeyTaskManager
    {
    }
}
