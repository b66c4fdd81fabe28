using System.Collections.Generic;

namespace QUAMEBEX {
	// ControllerInput's queues of the inputs not yet handed to the player, oldest first.
	public struct BufferedInputStates {
		public List<bool> fire;
		public List<bool> ability;
		public List<bool> abilityReleased;
		public List<float> directionX;
		public List<float> directionY;
	}
}
