namespace jalterix
{
    /// <summary>
    /// Subtask.type as the command plugin (009) names it for the custom alerts its commands create.
    /// </summary>
    public static class eCreateTaskType
    {
        public const int TYPE_COMMANDS = Subtask.TYPE_CUSTOM_ALERT;
    }
}
