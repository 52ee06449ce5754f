using REDLib.GameObjects;
using REDLib.Platform;

namespace ZoneServer.Controllers
{
    /// <summary>The controller a character has when it does nothing special (no trade open); the base of the others, ticked while active.</summary>
    public class DefaultController : IGameComponent
    {
        /// <summary>
        /// Taken when the instance is built, so the age of a controller counts from construction,
        /// not from assignment.
        /// </summary>
        public long AddTime { get; set; } = Time.Milliseconds();

        public long Duration { get; set; } = -1;

        public GameObject Object { get; set; }

        public virtual void Main(long now)
        {
        }
    }
}
