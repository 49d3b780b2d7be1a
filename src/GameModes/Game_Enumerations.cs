/*
 * Enumerations for game settings: line completion and falling styles, piece sets and order, drop
 * style, music and the value kinds a setting can take.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Quaronix.Flex.GameModes
{
	public enum CompleteStyle
	{
		Nothing,
		Lines,
		Straight,
		Squares,
	}

	public enum FallStyle
	{
		[Name("Pieces Fall")]
		PiecesFall,

		[Name("Remove Whole Line")]
		RemoveWholeLine,
	}

	public enum ModeType
	{
		Unknown,
		CheckBox,
		TimeSpanMilliseconds,
		Int32,
		Enumeration,
		Int32Special,
	}

	public enum Music
	{
		Off,
		Theme,
		Library,
	}

	public enum PiecePattern
	{
		Random,
		SequentialStop,
		SequentialLoop,
	}

	[Flags]
	public enum Pieces
	{
		None = 0,
		Monomino = 1,
		Domino = 2,
		Triomino = 4,
		Tetromino = 8,
		Pentomino = 16,
		Hexomino = 32,
		/// <summary>
		/// GameDefault is 31, the sum 1+2+4+8+16, so it combines Monomino through Pentomino and
		/// leaves out Hexomino (32).
		/// </summary>
		GameDefault = 31,
		Custom = 1024,
		Name = 1048576,
	}

	public enum QuickDropStyle
	{
		None,
		Soft,
		Hard,
	}

	public enum StageType
	{
		Above,
		Below,
	}
}
