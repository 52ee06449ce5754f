/*
 * Builds the AI object for a game object by type (characters get CharacterAI, mobs MobAI, other
 * types none) and attaches and initialises it.
 */
using REDLib.GameObjects;
using ZoneServer.AI;

namespace ZoneServer.Services {
    /*
     * Purpose: initalize and create AI for characters and mobs
     */
	
	internal static class AIService {

		internal static IAI CreateAI(GameObject Object) {
			switch (Object.Type) {
				case GameObjectType.Character:
					return new CharacterAI();
				case GameObjectType.Mob:
					return new MobAI();
				default:
					return null;
			}
		}

		internal static void InitAI(GameObject Object) {
			// An existing AI is left in place, so repeat calls neither replace nor re-initialise
			// it.
			if (Object.AI != null)
				return;

			Object.AI = CreateAI(Object);
			Object.AI.Init(Object);
		}
	}
}
