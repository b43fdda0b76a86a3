// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage (written from the game's call sites): the game only declares a StorageDevice field.
namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
    }
}
