/*
 * Timed effect that lifts the local character's hip like a rocketpack and then explodes. Execute
 * sets IsActive and registers two scheduler tasks under related ids. A timer task keyed by Id runs
 * finishAction when the duration ends. A periodic task keyed by PeriodicId applies updateAction
 * with the read force on every tick. finishAction removes the periodic task and spawns an
 * explosion at the hip. ForceEnd ends the effect early through the timer task.
 */
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace peak_standalone.Commands
{
    internal class ApplyRocketpackEffect : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "apply_rocketpack_effect";

        public bool IsActive { get; private set; }
        /// <summary>
        /// Deriving the periodic id from Id keeps the two tasks distinct while letting finishAction
        /// find and remove the periodic one.
        /// </summary>
        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReader reader = ArgsReaderFactory.NewReader(args);
            float durationInSec = reader.ReadFloat();
            float force = reader.ReadFloat();

            IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new()
            {
                durationInSec = durationInSec,
                id = Id,
                finishAction = finishAction,
            }, false);

            // A period of 0 seconds makes the push run on every scheduler tick for the whole
            // duration, so force is applied per tick, not once.
            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new()
            {
                id = PeriodicId,
                periodInSec = 0,
                periodicAction = () => updateAction(force),
            }, false);

            return true;
        }

        /// <summary>
        /// Goes through the timer task registered under Id rather than calling finishAction itself.
        /// </summary>
        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        void finishAction()
        {
            IsActive = false;
            ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);

            // The hip position is read before the rocketpack is spawned, so the explosion appears
            // where the body is at the end of the effect.
            Transform part = GameUtils.GetCharacterBodypart(BodypartType.Hip).transform;

            // A networked rocketpack is spawned only to read its explosionPrefab and is destroyed
            // at once. The explosion itself is instantiated locally, not through PhotonNetwork.
            GameObject spawned = PhotonNetwork.Instantiate("0_Items/Rocketpack", Character.localCharacter.Head + Vector3.up, Quaternion.identity);
            GameObject prefab = spawned.GetComponent<Rocketpack>().explosionPrefab;
            PhotonNetwork.Destroy(spawned);

            GameObject.Instantiate(prefab, position: part.position, rotation: Quaternion.identity);

            Utils.logger.LogInfo($"{Id} ends");
        }

        void updateAction(float force)
        {
            Rigidbody rb = Character.localCharacter.refs.ragdoll.partDict[BodypartType.Hip].Rig;

            rb.AddForce(Vector3.up * force, ForceMode.Impulse);
            // The torque axis is perpendicular to both up and the hip's direction of travel, so
            // the body tips toward its motion. A zero velocity normalizes to a zero vector, which
            // gives no torque.
            rb.AddTorque(Vector3.Cross(Vector3.up, rb.linearVelocity.normalized) * force);
        }
    }
}
