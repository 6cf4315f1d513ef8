// Stand-in for the XInputDotNetPure gamepad wrapper: no pad is connected until the program hosting the
// game plugs a virtual one in with SetState; SetVibration keeps the motor values last given to each pad.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }
	public enum ButtonState { Released, Pressed }

	public struct GamePadButtons
	{
		public ButtonState Start, Back, Guide, LeftStick, RightStick, LeftShoulder, RightShoulder, A, B, X, Y;
	}

	public struct GamePadDPad
	{
		public ButtonState Up, Down, Left, Right;
	}

	public struct GamePadTriggers
	{
		public float Left, Right;
	}

	public struct StickValue
	{
		public float X, Y;
	}

	public struct GamePadThumbSticks
	{
		public StickValue Left, Right;
	}

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadDPad DPad;
		public GamePadTriggers Triggers;
		public GamePadThumbSticks ThumbSticks;
	}

	public static class GamePad
	{
		static readonly GamePadState[] states = new GamePadState[4];

		/// <summary>The motor values last given to each pad: left (low frequency) and right (high frequency).</summary>
		public static readonly float[] LeftMotor = new float[4], RightMotor = new float[4];

		public static GamePadState GetState(PlayerIndex playerIndex) => states[(int)playerIndex];

		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			LeftMotor[(int)playerIndex] = leftMotor;
			RightMotor[(int)playerIndex] = rightMotor;
		}

		/// <summary>Plugs in, changes or (with a state whose IsConnected is false) unplugs a virtual pad.</summary>
		public static void SetState(PlayerIndex playerIndex, GamePadState state) { states[(int)playerIndex] = state; }
	}
}
