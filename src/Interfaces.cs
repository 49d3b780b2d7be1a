/*
 * Two small contracts: one maps an input state to the next GameMode, and one exposes a type's
 * items as an enumerable sequence.
 */
using System.Collections.Generic;
using Quaronix.Flex.Menu;
using Quaronix.Flex.Performance;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Quaronix.Flex
{
	public interface IControllable
	{
		GameMode ProcessInputState(Input.InputState inputState);
	}

	public interface IEnumeratable<T>
	{
		IEnumerable<T> Enumerate();
	}
}
