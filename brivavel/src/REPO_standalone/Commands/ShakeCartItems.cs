/*
 * Finds the cart closest to the target player and kicks each item in it with one random impulse.
 * Six arguments give ranges for the first horizontal axis, the vertical axis and the second
 * horizontal axis. It returns false when no cart is found or the cart's item list is null. Items
 * lacking a PhysGrabObject or rigidbody are skipped.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ShakeCartItems : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "shake_cart_items";

    public bool Execute(IEnumerable<string> args) => Execute(args, GameUtils.LocalPlayer);

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float minAmplitude = wrapper.ReadFloat(5);
        float maxAmplitude = wrapper.ReadFloat(10);

        float minY = wrapper.ReadFloat(5);
        float maxY = wrapper.ReadFloat(20);
        
        float minXZ = wrapper.ReadFloat(5);
        float maxXZ = wrapper.ReadFloat(10);
        
        GameObject cart = GameUtils.GetClosestCart(targetPlayer.transform.position);
        if (cart == null)
        {
            Utils.logger.LogWarning("can't find cart");
            return false;
        }

        List<PhysGrabInCart.CartObject> itemList = GameUtils.GetCartItems(cart);
        if (itemList == null)
        {
            return false;
        }

        foreach (PhysGrabInCart.CartObject candidateItem in itemList)
        {
            if (candidateItem.physGrabObject == null)
            {
                continue;
            }

            if (candidateItem.physGrabObject.rb == null)
            {
                continue;
            }

            // X uses the amplitude range and Z the XZ range, each with a random sign, while Y is
            // never flipped. With bounds of 5–10, 5–20 and 5–10, one item might get (-7, 12, 6).
            float forceX = Utils.GetRandomBetween(minAmplitude, maxAmplitude) * MathUtility.GetRandomSign();
            float forceY = Utils.GetRandomBetween(minY, maxY);
            float forceZ = Utils.GetRandomBetween(minXZ, maxXZ) * MathUtility.GetRandomSign();
            candidateItem.physGrabObject.rb.AddForce(new Vector3(forceX, forceY, forceZ), ForceMode.Impulse);
        }

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
