/*
 * Moves one object in a straight line. MoveTo sets the start and destination, announces the move
 * to the characters that see it and registers the controller with the MoveEngine, whose ticks call
 * Main with the elapsed seconds to advance the position until it arrives. Stop takes the
 * controller out of the engine, clears the destination and the MoveTarget property, and optionally
 * announces where the object halted. X and Y keep the running position between ticks and are
 * copied to Position each step. Speed is read on every use, so a mount or speed change applies on
 * the next tick.
 */
using System;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using REDLib.Platform;
using ZoneServer.Engines;

namespace ZoneServer.Controllers
{
    /// <summary>Moves a GameObject along a straight path at its walk or run speed, ticked by the MoveEngine, and stops it.</summary>
    public class MoveController
    {

        private readonly GameObject Object;
        /// <summary>
        /// Running position along the path, reset from Position by each MoveTo.
        /// </summary>
        private double X;
        private double Y;

        private bool IsWalking;
        private Vector2 Destination;

        public MoveController(GameObject gameObject)
        {
            Object = gameObject;
        }

        public void SetWalk(bool isWalking)
        {
            IsWalking = isWalking;
        }

        public void MoveTo(Vector2 from, Vector2 to, bool isReinforce = false)
        {
            if (Object?.Position == null || to == null)
            {
                return;
            }

            if (from != null)
            {
                Object.Position.X = from.X;
                Object.Position.Y = from.Y;
            }

            X = Object.Position.X;
            Y = Object.Position.Y;
            // A new vector is built from the target's coordinates rather than keeping the
            // caller's.
            Destination = new Vector2(to.X, to.Y);
            Object.Position.D = Vector2.Angle(Object.Position, Destination, true);
            Object.IsMoving = true;
            // where it is heading, for those who come to see it on the way (ObjectService.Spawn)
            Object.Properties["MoveTarget"] = new Movement { Destination = Destination, BaseTime = Time.Milliseconds() };

            // The Contains check keeps a second MoveTo during a move from registering the
            // controller twice.
            if (!MoveEngine.MoveControllers.Contains(this))
            {
                MoveEngine.MoveControllers.AddSafe(this);
            }

            // A reinforce move uses the reinforce walk or run command and is also sent to the
            // moving character itself; an ordinary move goes only to others.
            NETCOMMAND command = isReinforce
                ? (IsWalking ? NETCOMMAND.NC_ACT_REINFORCE_WALK_CMD : NETCOMMAND.NC_ACT_REINFORCE_RUN_CMD)
                : (IsWalking ? NETCOMMAND.NC_ACT_SOMEONEMOVEWALK_CMD : NETCOMMAND.NC_ACT_SOMEONEMOVERUN_CMD);

            var message = new NetworkMessage(command);
            // Body: handle, start X and Y, destination X and Y, speed, then a zero word;
            // coordinates are truncated to whole units.
            message.Write((ushort)Object.Handle);
            message.Write((uint)Object.Position.X);
            message.Write((uint)Object.Position.Y);
            message.Write((uint)Destination.X);
            message.Write((uint)Destination.Y);
            message.Write((ushort)Speed);
            message.Write((ushort)0);
            Broadcast(message, isReinforce);
        }

        /// <summary>Advances the object by the time passed since the last tick, in seconds; stops it at the destination.</summary>
        public void Main(double elapsed)
        {
            if (Object?.Position == null || Destination == null || !Object.IsMoving)
            {
                Stop(null, false, false);
                return;
            }

            double dx = Destination.X - X;
            double dy = Destination.Y - Y;
            double remaining = Math.Sqrt(dx * dx + dy * dy);
            // The distance covered this tick is speed times elapsed seconds, never negative: at
            // speed 120 and 0.05 s the step is 6, so with 5 units left the object lands on the
            // destination and stops without a broadcast.
            double step = Speed * Math.Max(0d, elapsed);

            if (step >= remaining || remaining <= 0)
            {
                Object.Position.X = Destination.X;
                Object.Position.Y = Destination.Y;
                Stop(null, false, false);
                return;
            }

            // Advances along the unit vector toward the destination by the step length.
            X += dx / remaining * step;
            Y += dy / remaining * step;
            Object.Position.X = X;
            Object.Position.Y = Y;
        }

        /// <summary>Stops the object, at the given point where there is one; tells those who see it when broadcast is set.</summary>
        public void Stop(Vector2 at, bool broadcast, bool isReinforce)
        {
            // Removal comes first so the engine stops ticking this controller even when the object
            // has no position.
            MoveEngine.MoveControllers.RemoveSafe(this);
            Destination = null;
            Object?.Properties.Remove("MoveTarget");

            if (Object?.Position == null)
            {
                return;
            }

            Object.IsMoving = false;

            if (at != null)
            {
                Object.Position.X = at.X;
                Object.Position.Y = at.Y;
            }

            if (!broadcast)
            {
                return;
            }

            var message = new NetworkMessage(isReinforce ? NETCOMMAND.NC_ACT_REINFORCE_STOP_CMD : NETCOMMAND.NC_ACT_SOMEONESTOP_CMD);
            message.Write((ushort)Object.Handle);
            message.Write((uint)Object.Position.X);
            message.Write((uint)Object.Position.Y);
            Broadcast(message, isReinforce);
        }

        private double Speed
        {
            get
            {
                // A mount's stats replace the object's own while it rides.
                var stats = Object.Mount?.Stats ?? Object.Stats;
                return IsWalking ? stats.CurrentWalkSpeed : stats.CurrentRunSpeed;
            }
        }

        private void Broadcast(NetworkMessage message, bool withSelf)
        {
            var viewers = Object.VisibleObjects;
            // Each character in view except the mover gets the message; the mover gets it only
            // when withSelf is set and it is a character.
            for (int i = viewers.GetUpperBound(); i >= 0; i--)
            {
                if (viewers[i] is Character viewer && viewer != Object)
                {
                    message.Send(viewer.Client);
                }
            }

            if (withSelf && Object is Character self)
            {
                message.Send(self.Client);
            }
        }
    }
}
