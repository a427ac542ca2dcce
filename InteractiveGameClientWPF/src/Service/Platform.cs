/*
 * Plain base data for services: an id, a display name and two capability flags, set by subclasses
 * through protected setters.
 */
namespace InteractiveGameClientWPF.Service
{
    public class Platform
    {
        public string ID { get; protected set; }
        public string Name { get; protected set; }
        public bool CanGiveAccessToSub { get; protected set; }
        public bool CanGiveAccessToUserLogin { get; protected set; }
    }
}
