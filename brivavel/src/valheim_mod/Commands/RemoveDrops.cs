/*
 * Removes loose dropped items from the world, either locally or on every peer through the
 * bft_RemoveDrops RPC. Each peer scans the ItemDrop objects in its loaded scene and destroys only
 * those whose network view it owns. In the broadcast case, each peer therefore clears its own
 * share.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class RemoveDrops : IConsoleCommand
    {
        public static RemoveDrops sharedInstance;

        public string Id => "items_removedrops";

        public RemoveDrops()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage package = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_RemoveDrops", package);
            }
            else
            {
                RemoveAllDrops();
            }
           
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void RemoveAllDrops()
        {
            // FindObjectsOfType without the include-inactive flag returns only active, loaded
            // objects, so drops in unloaded areas are untouched.
            ItemDrop[] items = UnityEngine.Object.FindObjectsOfType<ItemDrop>();
            foreach (ItemDrop itemDrop in items)
            {
                Fish fish = itemDrop.gameObject.GetComponent<Fish>();

                // Fish also carry ItemDrop; those still in water are kept, and only fish out of
                // water count as drops.
                if (fish == null || fish.IsOutOfWater())
                {
                    ZNetView netView = itemDrop.GetComponent<ZNetView>();
                    // Only views that are valid and owned by this peer are destroyed; drops owned
                    // by other peers are left to them.
                    if (netView != null && netView.IsValid() && netView.IsOwner())
                    {
                        netView.Destroy();
                    }
                }
            }
        }
    }
}
