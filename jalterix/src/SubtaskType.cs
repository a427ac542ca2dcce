namespace jalterix
{
    /// <summary>
    /// Subtask.type as the host (008) names it: an alert subtask goes to the alert queue.
    /// </summary>
    public static class SubtaskType
    {
        public const int Alert = Subtask.TYPE_CUSTOM_ALERT;
    }
}
