using REDLib.GameObjects;

namespace ZoneServer.Components
{
    /// <summary>
    /// A default component.
    /// <para>Components are used to give GameObjects special functionality.</para>
    /// <para>Components that inherit from DefaultComponent will be ticked if they are added to the object's Components list.</para>
    /// </summary>
    public class DefaultComponent : IGameComponent
    {
        /// <summary>
        /// AddTime and Duration are only stored here; nothing in this class reads them, so expiry
        /// depends on whatever ticks the component.
        /// </summary>
        public long AddTime { get; set; }
        
        public long Duration { get; set; }

        /// <summary>
        /// The object the component is attached to.
        /// </summary>
        public GameObject Object { get; set; }

        /// <summary>
        /// The function called when the component ticks.
        /// </summary>
        public virtual void Main(long Now) { }
    }
}
