/*
 * Lists the player input actions: piece movement and rotation, dropping and storing, pause, menu
 * and help, and scrolling, plus input-kind groupings.
 */
namespace Quaronix.Flex
{
	public enum GameAction
	{
		Up,
		Down,
		Left,
		Right,
		Clockwise,
		CounterClockwise,
		Flip,
		QuickDrop,
		Store,

		Pause,
		Menu,
		Help,

		ScrollUp,
		ScrollDown,
	}

	public enum GameActionType
	{
		Button,
		DPad,
		Advance,
	}

	public enum GameActionCartesian
	{
		RotationPosition,
		FastMove,
	}

	public enum GameActionRay
	{
		SlideLeft,
		SlideRight,
	}
}
