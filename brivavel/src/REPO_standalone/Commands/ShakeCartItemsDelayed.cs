/*
 * Shakes every item in the cart closest to the target player in two stages. First comes an
 * immediate upward impulse, then a coroutine on each item repeats a horizontal push. Besides the
 * six range arguments of the plain shake, it reads a delay in seconds and a repeat count. A
 * missing cart or a null item list returns false.
 */
using System.Collections;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ShakeCartItemsDelayed : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "shake_cart_items_delayed";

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
        
        float secondsDelay = wrapper.ReadFloat(0.5f);
        int count = wrapper.ReadInt(3);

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

            float forceX = Utils.GetRandomBetween(minAmplitude, maxAmplitude) * MathUtility.GetRandomSign();
            float forceY = Utils.GetRandomBetween(minY, maxY);
            float forceZ = Utils.GetRandomBetween(minXZ, maxXZ) * MathUtility.GetRandomSign();
            
            // Only the vertical part is applied now. The random X and Z are captured for the
            // coroutine, so every later push on this item reuses the same direction.
            candidateItem.physGrabObject.rb.AddForce(new Vector3(0, forceY, 0), ForceMode.Impulse);

            IEnumerator routine = ForceWithDelay(candidateItem.physGrabObject.rb, forceX, forceZ, secondsDelay, count);
            // The coroutine runs on the item's own PhysGrabObject, so it lives and stops with that
            // component rather than with this command.
            candidateItem.physGrabObject.StartCoroutine(routine);
        }

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

    private IEnumerator ForceWithDelay(Rigidbody rb, float forceX, float forceZ, float delay, int count)
    {
        // Post-decrement makes the loop run exactly count times, each after waiting the delay. A
        // count of 3 with a delay of 0.5 gives pushes at 0.5, 1.0 and 1.5 seconds, and zero or a
        // negative count gives none.
        while (count-- > 0)
        {
            yield return new WaitForSeconds(delay);
            rb.AddForce(new Vector3(forceX, 0, forceZ), ForceMode.Impulse);
        }
    }
}
