using System;
using System.Linq;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Movers;

namespace REDLib.GameObjects
{
    /// <summary>Anything that stands on a map: characters, mobs, NPCs, doors, drops, movers, effects.</summary>
    public class GameObject
    {
        /// <summary>Every component attached to any object; the engine ticks them.</summary>
        public static FastList<IGameComponent> ActiveComponents { get; } = new FastList<IGameComponent>();

        public GameObject() { }

        protected GameObject(GameObjectType type)
        {
            Type = type;
        }

        public ObjectHandle Handle { get; set; }
        public GameObjectType Type { get; set; }
        public GameObjectState State { get; set; } = GameObjectState.Idle;
        public Position Position { get; set; } = new Position();
        public GameObjectStats Stats { get; set; } = new GameObjectStats();
        public byte Level { get; set; }
        public IAI AI { get; set; }

        public FastList<AbStateInstance> AbStates { get; set; } = new FastList<AbStateInstance>();
        public FastList<IGameComponent> Components { get; } = new FastList<IGameComponent>();
        public FastList<GameObject> VisibleObjects { get; set; } = new FastList<GameObject>();
        public FastDictionary<string, object> Properties { get; } = new FastDictionary<string, object>();

        /// <summary>The souls this object has gathered on each target.</summary>
        public FastDictionary<GameObject, byte> Souls { get; } = new FastDictionary<GameObject, byte>();

        private GameObject target;

        /// <summary>The selected object; setting it keeps the target's SelectedBy list.</summary>
        public GameObject Target
        {
            get => target;
            set
            {
                var old = target;
                if (old == value)
                    return;
                target = value;
                old?.SelectedBy.RemoveSafe(this);
                if (value != null && !value.SelectedBy.Contains(this))
                    value.SelectedBy.AddSafe(this);
            }
        }

        /// <summary>The objects that have this object as their target.</summary>
        public FastList<GameObject> SelectedBy { get; } = new FastList<GameObject>();

        public FastList<Character> VisibleCharacters => new FastList<Character>(VisibleObjects.ToArray().OfType<Character>());

        /// <summary>One bit per abstate index set on the object.</summary>
        public byte[] StateBits { get; private set; } = new byte[0];

        public MoverInstance Mount { get; set; }
        public string AnimationIndx { get; set; } = "";

        public bool IsVisible { get; set; } = true;
        public bool IsDead { get; set; }
        public bool IsMoving { get; set; }
        public bool IsAdminImmortal { get; set; }
        public bool IsCastAborted { get; set; }
        public bool WasBashing { get; set; }
        public long KillTime { get; set; }
        public GameObject Killer { get; set; }
        public int StaticDamage { get; set; }
        public byte LastActionCode { get; set; }
        public byte NextActionCode { get; set; }
        public ushort LastCastedSkillIndex { get; set; }

        public bool IsAbStateSet(ABSTATEINDEX index) => IsAbStateSet(index, out _);

        /// <summary>Whether an abstate of the given index is on the object; duration is its remaining keep time.</summary>
        public bool IsAbStateSet(ABSTATEINDEX index, out long duration)
        {
            duration = 0;
            for (int i = AbStates.GetUpperBound(); i >= 0; i--)
            {
                var abState = AbStates[i];
                if (abState?.AbState != null && abState.AbState.Index == index)
                {
                    duration = abState.KeepTime;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Lengthens every abstate on the object that has a sub state of the given type.</summary>
        public void AddKeepTime(SubStateType type, int time)
        {
            for (int i = AbStates.GetUpperBound(); i >= 0; i--)
            {
                var abState = AbStates[i];
                if (abState?.AbState?.SubAbStates == null)
                    continue;

                foreach (var subAbState in abState.AbState.SubAbStates.Values)
                {
                    if (subAbState.Type == type)
                    {
                        abState.KeepTime += time;
                        break;
                    }
                }
            }
        }

        /// <summary>Calls action for each character on this object's map that has it as its target.</summary>
        public void ToSelectedBy(Action<GameObject> action, bool ignoreSelf = false)
        {
            var selectors = SelectedBy.ToArray();
            for (int i = 0; i < selectors.Length; i++)
            {
                var obj = selectors[i];
                if (!(obj is Character) || obj.Target != this || obj.Position?.Map != Position?.Map)
                    continue;
                if (ignoreSelf && obj == this)
                    continue;
                action(obj);
            }
        }

        /// <summary>Rebuilds StateBits from the abstates on the object.</summary>
        public void ResetStateBit()
        {
            var abStates = AbStates.ToArray();
            uint max = 0;
            foreach (var abState in abStates)
            {
                if (abState?.AbState != null && (uint)abState.AbState.Index > max)
                    max = (uint)abState.AbState.Index;
            }

            var bits = new byte[max / 8 + 1];
            foreach (var abState in abStates)
            {
                if (abState?.AbState == null)
                    continue;
                uint index = (uint)abState.AbState.Index;
                bits[index / 8] |= (byte)(1 << (int)(index % 8));
            }
            StateBits = bits;
        }

        public void Detach(IGameComponent component)
        {
            Components.RemoveSafe(component);
            ActiveComponents.RemoveSafe(component);
        }
    }
}
