/*
 * Runs one game session made of several boards that share the same settings, content loader and
 * sprite batch. The constructor zeroes three worst-time timers and fills a grid of random
 * background tiles sized to the back buffer. It then creates settings.Boards boards. Each frame,
 * UpdateGame reads every active input, combines the states, hands the combined state to each
 * board, updates the boards and returns the resulting game mode. Draw and DrawBackground render
 * the boards or sidebars, the overlay text and the tiled background. PlayerMessage carries the
 * text of a MessageException to the overlay shown in Message mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Quaronix.Flex.Performance;
using Microsoft.Xna.Framework.Graphics;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
	public class GameInstance
	{
		private GameSettings settings;
		List<Board> boards;
		private ContentLoader contentLoader;
		private Rectangle titleSafe;
		private Rectangle backBuffer;
		private Texture2D[] backgroundTextures;
		private SpriteBatch spriteBatch;

		public string PlayerMessage { get; set; }

		public GameInstance(GameSettings settings, ContentLoader contentLoader, Rectangle titleSafe, Rectangle backBuffer, SpriteBatch spriteBatch)
		{
			// Zeroing these entries registers them in Timers, and SetIfLarger only updates keys
			// that already exist, so without these calls no worst time would ever be kept.
			Timers.Set(TimerItem.WorstUpdateTime, TimeSpan.Zero);
			Timers.Set(TimerItem.WorstDrawTime, TimeSpan.Zero);
			Timers.Set(TimerItem.WorstPieceDraw, TimeSpan.Zero);

			this.settings = settings;
			this.contentLoader = contentLoader;
			this.titleSafe = titleSafe;
			this.backBuffer = backBuffer;
			this.spriteBatch = spriteBatch;

			SetupBackgroundBlocks();

			boards = new List<Board>();
			// A Boards value of zero or less leaves the list empty, and UpdateGame then finds no
			// board still playing and returns Ended.
			for (int boardNumber = 0; boardNumber < settings.Boards; boardNumber++)
			{

				Board board = new Board(
					this.settings,
					this.titleSafe,
					this.spriteBatch,
					this.contentLoader);

				boards.Add(board);
			}
		}

		private void SetupBackgroundBlocks()
		{
			ColorPalette palette = new ColorPalette(settings, contentLoader);
			Texture2D texture = palette.GetTexture(0);
			// One extra tile per axis covers the remainder when the buffer is not a whole number
			// of tiles, e.g. a 1280-wide buffer with 48-pixel tiles gives 1280 / 48 = 26, plus 1,
			// so 27 columns.
			int xCount = (backBuffer.Width / texture.Bounds.Width) + 1;
			int yCount = (backBuffer.Height / texture.Bounds.Height) + 1;

			backgroundTextures = new Texture2D[xCount * yCount];

			for (int i = 0; i < backgroundTextures.Length; i++)
			{
				backgroundTextures[i] = palette.RandomTexture();
			}
		}

		public void Draw(GameMode mode)
		{
			// When paused with ShowBoardOnPause off, only the sidebars are drawn, so the board
			// contents stay hidden behind the Paused text.
			if (mode != GameMode.Paused || settings.ShowBoardOnPause)
			{
				boards.ForEach(board => board.Draw());
			}
			else
			{
				boards.ForEach(board => board.DrawSidebars());
			}

			switch (mode)
			{
				case GameMode.Paused:
					contentLoader.Text.MiddleText("Paused");
					break;
				case GameMode.Message:
					contentLoader.Text.MiddleText(PlayerMessage);
					break;
				case GameMode.Started:
					// Tried in order: the custom started message, then the generated objective
					// text, then a fixed phrase.
					contentLoader.Text.MiddleText(settings.StartedMessage ?? ObjectiveText.GetStartedText(settings) ?? "Good luck");
					break;
				case GameMode.Ended:
					contentLoader.Text.MiddleText("Game Over\r\n(Press [START])");
					break;
			}
		}

		/// <summary>
		/// Tiles the area row by row, stepping by the first texture's size and taking the next
		/// array entry for each cell, drawn with a dark gray tint. Because i keeps counting across
		/// rows, the area must not need more cells than the grid counted in SetupBackgroundBlocks.
		/// </summary>
		public void DrawBackground(Rectangle backBufferArea)
		{
			Texture2D firstTexture = backgroundTextures[0];
			int i = 0;
			int xStep = firstTexture.Bounds.Width;
			int yStep = firstTexture.Bounds.Height;
			for (int y = backBufferArea.Y; y < backBufferArea.Bottom; y += yStep)
			{
				for (int x = backBufferArea.X; x < backBufferArea.Right; x += xStep)
				{
					Texture2D texture = backgroundTextures[i];
					Rectangle destination = texture.Bounds;
					destination.Offset(x, y);
					spriteBatch.Draw(texture, destination, new Color(50, 50, 50));
					i++;
				}
			}
		}

		/// <summary>
		/// If no board is playing on entry, input is skipped entirely and Ended is returned. Ended
		/// also replaces a Message or board result when the last board stops during this frame.
		/// </summary>
		public GameMode UpdateGame(GameTime gameTime)
		{
			GameMode mode = GameMode.NoAction;

			bool stillPlaying = boards.Any(board => board.StillPlaying);
			if (stillPlaying)
			{
				Dictionary<PlayerIndex, Input.InputState> inputStates = new Dictionary<PlayerIndex, Input.InputState>();
				foreach (Input input in App.Instance.ActiveInputs)
				{
					// A true result from UpdateState pauses the game at once, before any board acts
					// this frame.
					if (input.UpdateState())
					{
						return GameMode.Paused;
					}

					Input.InputState state = input.CalculateInputState(gameTime);

					// Add throws if two active inputs report the same PlayerIndex.
					inputStates.Add(input.PlayerIndex, state);
				}

				// Every board receives this one merged state, so all players' inputs act on each
				// board together.
				Input.InputState inputState = Input.InputState.Combine(inputStates.Values);
				try
				{
					foreach (Board board in boards)
					{
						// Each board overwrites mode, so only the last board's result is kept.
						mode = board.ProcessInputState(inputState);
					}
				}
				catch (MessageException ex)
				{
					// The throw ends the loop, so boards after the one that threw process no input
					// this frame, though all of them are still updated below.
					PlayerMessage = ex.Message;
					mode = GameMode.Message;
				}

				// Boards are updated even when the frame ended in Message mode.
				boards.ForEach(board => board.Update(gameTime));

				stillPlaying = boards.Any(board => board.StillPlaying);
			}

			if (!stillPlaying)
			{
				mode = GameMode.Ended;
			}

			return mode;
		}
	}
}
