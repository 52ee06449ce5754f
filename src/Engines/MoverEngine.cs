/*
 * Applies ongoing mount effects to characters that are riding. Add and Remove maintain
 * CharactersOnMovers without duplicates. Main drops riders whose Mount is gone and sends each
 * rider its mount's speeds once. On each RecoveryTick of the grade's upgrade effect, it sets that
 * effect's ability state and restores a share of max HP and SP.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Movers;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Mover;
using REDLib.Platform;
using System;
using ZoneServer.Logic;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class MoverEngine : IEngine
    {
        public static volatile FastList<Character> CharactersOnMovers = new FastList<Character>();

        public void Main(long now)
        {
            for (int x = 0; x < CharactersOnMovers.Count; x++)
            {
                Character CharacterOnMover = CharactersOnMovers[x];

                MoverInstance Mover = CharacterOnMover.Mount;

                if (Mover == null)
                {
                    Remove(CharacterOnMover);
                    // Stepping the index back keeps the forward loop from skipping the rider that
                    // follows a removal.
                    x--;
                    continue;
                }

                // a rider's client learns the mount's speed once after it mounts
                if (!CharacterOnMover.HasUpdatedMountSpeed)
                {
                    CharacterOnMover.HasUpdatedMountSpeed = true;
                    new PROTO_NC_ACT_MOVESPEED_CMD((ushort)Mover.Stats.CurrentWalkSpeed, (ushort)Mover.Stats.CurrentRunSpeed).Send(CharacterOnMover);
                }

                // The effect is looked up by the mount's Grade. If the entry is null, comparing
                // against a null RecoveryTick gives false, so no recovery happens.
                MoverUpgradeEffect Effect = Program.MoverUpgradeEffect[Mover.Grade];

                if (now - Mover.LastTick >= Effect?.RecoveryTick)
                {
                    Mover.LastTick = now;
                    AbStateService.Set(CharacterOnMover.Mount, CharacterOnMover, Effect.AbStateIndex, (int)Effect.AbStateStrength);
                    // HPSPRecovery is in thousandths of the maximum. Example: 50 with max HP 2000
                    // adds round(2000 × 0.05) = 100. ChangeHP and ChangeSP receive the new total,
                    // not the amount added.
                    CharacterService.ChangeHP(CharacterOnMover, CharacterOnMover.Stats.CurrentHP + (int)Math.Round(CharacterOnMover.Stats.CurrentMaxHP * (Effect.HPSPRecovery / 1000.0)));
                    CharacterService.ChangeSP(CharacterOnMover, CharacterOnMover.Stats.CurrentSP + (int)Math.Round(CharacterOnMover.Stats.CurrentMaxSP * (Effect.HPSPRecovery / 1000.0)));
                }
            }
        }

        public static void Add(Character character)
        {
            // Riders without a mount are not added, and a rider already in the list is not added
            // twice.
            if (character.Mount == null || CharactersOnMovers.Contains(character)) return;
            CharactersOnMovers.Add(character);
        }

        public static void Remove(Character character)
        {
            // Removing someone who is not listed does nothing.
            if (!CharactersOnMovers.Contains(character)) return;
            CharactersOnMovers.Remove(character);
        }
    }
}
