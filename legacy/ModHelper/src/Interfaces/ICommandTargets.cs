namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс для команд, которые используются для всех игроков или для одного
    /// </summary>
    public interface ICommandTargets
    {
        /// <summary> Воздействие на всех игроков или на одного ? </summary>
        bool IsAllPlayers { get; }
    }
}
