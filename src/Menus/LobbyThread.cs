/*
 * A ThreadWork subclass whose constructor and Work both do nothing.
 */
namespace Creed_Arena.Menus
{
    class LobbyThread : ThreadWork
    {
        public LobbyThread() { }
        public override void Work() { }
    }
}
