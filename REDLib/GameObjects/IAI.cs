/*
 * Contract for an object's behaviour driver, kept in GameObject.AI: Init takes the object it
 * drives, Main takes the current time, and the other members feed it attacks, death, casts and
 * movement orders.
 */
using REDLib.Mathematics;
using REDLib.Skills;

namespace REDLib.GameObjects
{
    public interface IAI
    {
        void Init(GameObject gameObject);
        void Main(long now);
        void SetIsWalking(bool value);
        void SetIsAutoAttacking(bool value);
        void OnAttacked(GameObject gameObject, int aggro, int dmg, bool fromFamily = false);
        void OnDead(GameObject killer);
        void Cast(ActiveSkillInstance skill, GameObject targetObject, Vector2 targetLocation);
        void MoveTo(Vector2 from, Vector2 to, double breathe = 0, bool isReinforce = false);
        void MoveTo(Vector2 to, double breathe = 0);
        void StopMovement(Vector2 at);
        void DisableAggro();
    }
}
