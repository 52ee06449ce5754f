/*
 * Passes a player character's client requests for walking, moving, stopping, auto-attack and
 * casting to a MoveController and a BattleController, both created for the object in Init, which
 * must run before any other call. Main is the per-tick step, and it only tops up HP and SP while
 * the living character is inside a mini house. Dispose stops movement without telling viewers,
 * disposes the battle controller and drops all three references. After Dispose the instance is not
 * meant to be used.
 */
namespace ZoneServer.AI
{
    using System;

    using REDLib.GameObjects;
    using REDLib.GameObjects.Characters;
    using REDLib.GameObjects.Items;
    using REDLib.Mathematics;
    using REDLib.Skills;

    using global::ZoneServer.Controllers;
    using global::ZoneServer.Logic;
    using global::ZoneServer.Services;

    using Time = REDLib.Platform.Time;

    /// <summary>Carries out what a player's client asks of its character: moving, attacking, casting, using items; and the rest in a mini house.</summary>
    internal class CharacterAI : IAI, IDisposable
    {
        protected volatile Character Character;
        protected BattleController BattleController;
        protected MoveController MoveController;

        public void Init(GameObject gameObject)
        {
            // The as cast leaves Character null for a non-character object; Main then does
            // nothing, while both controllers are still built for the object.
            Character = gameObject as Character;
            BattleController = new BattleController(gameObject);
            MoveController = new MoveController(gameObject);
        }

        public void Main(long now)
        {
            if (Character == null || Character.IsDead || !Character.IsInHouse)
            {
                return;
            }

            var miniHouse = Character.MiniHouse?.MiniHouse;
            if (miniHouse == null)
            {
                return;
            }

            // HP rises by the house's recovery amount, capped at the maximum: with 90 of 100 HP
            // and a recovery of 25, the new value is min(100, 115) = 100. NextMHHPTick is only
            // compared here, not moved forward.
            if (now >= Character.NextMHHPTick && Character.Stats.CurrentHP < Character.Stats.CurrentMaxHP)
            {
                CharacterService.ChangeHP(Character, Math.Min(Character.Stats.CurrentMaxHP, Character.Stats.CurrentHP + miniHouse.HPRecoveryAmount));
            }

            if (now >= Character.NextMHSPTick && Character.Stats.CurrentSP < Character.Stats.CurrentMaxSP)
            {
                CharacterService.ChangeSP(Character, Math.Min(Character.Stats.CurrentMaxSP, Character.Stats.CurrentSP + miniHouse.SPRecoveryAmount));
            }
        }

        public void SetIsWalking(bool value)
        {
            MoveController.SetWalk(value);
        }

        public void OnAttacked(GameObject gameObject, int aggro, int dmg, bool fromFamily = false)
        {
        }

        public void OnDead(GameObject killer)
        {
            // Stops where it stands and tells viewers, then ends combat and clears the target.
            MoveController.Stop(null, true, false);
            BattleLogic.CeaseFire(Character);
            Character.Target = null;
        }

        public void SetIsAutoAttacking(bool value)
        {
            BattleController.SetAutoAttacking(value);
        }

        public void Cast(ActiveSkillInstance skill, GameObject targetObject, Vector2 targetLocation)
        {
            BattleController.Cast(skill, targetObject, targetLocation, Time.Milliseconds());
        }

        public void Cast(ItemInstance item)
        {
            BattleController.Cast(item, Time.Milliseconds());
        }

        public void MoveTo(Vector2 from, Vector2 to, double breathe = 0, bool isReinforce = false)
        {
            if (breathe > 0)
            {
                // With a positive breathe, the destination is replaced by Vector2.Point of the
                // target, breathe and the angle from the target to the character's current
                // position; zero or less keeps the target as given.
                to = Vector2.Point(to, breathe, Vector2.Angle(to, Character.Position, true));
            }

            MoveController.MoveTo(from, to, isReinforce);
        }

        public void MoveTo(Vector2 to, double breathe = 0)
        {
            MoveTo(Character.Position, to, breathe);
        }

        public void ReinforceMove(Vector2 to)
        {
            MoveTo(Character.Position, to, isReinforce: true);
        }

        public void StopMovement(Vector2 at)
        {
            MoveController.Stop(at, true, false);
        }

        public void ReinforceStop(Vector2 at)
        {
            MoveController.Stop(at, true, true);
        }

        // a player's character keeps no aggro table: these are for mobs
        public void EnableAggro()
        {
        }

        public void DisableAggro()
        {
        }

        public void Dispose()
        {
            // Stopping also takes the controller out of the MoveEngine list, so it is no longer
            // ticked; no stop is broadcast here.
            MoveController?.Stop(null, false, false);
            BattleController?.Dispose();
            Character = null;
            MoveController = null;
            BattleController = null;
        }
    }
}
