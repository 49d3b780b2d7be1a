using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Quaronix.Flex.GameModes;
using System.Xml.Serialization;
#if ANDROID
using Microsoft.Xna.Framework.Input.Touch;
#endif

namespace Quaronix.Flex
{
	public abstract class Input
	{
		public static Input CreateGamepad(GameSettings settings, PlayerIndex player)
		{
			return new Gamepad(settings, player);
		}

		internal static Input CreateKeyboard(GameSettings settings, Storage storage)
		{
			return new Keyboard(settings);
		}

		private readonly Dictionary<GameAction, Func<bool>[]> isPressedFuncs;
		private readonly Dictionary<GameActionCartesian, Func<Vector2>> cartesianFuncs;
		private readonly Dictionary<GameActionRay, Func<float>> rayFuncs;

		Dictionary<ActionType, Func<TimeSpan>> timerLengths;
		Dictionary<GameAction, TimeSpan> lastPressTimes;

		public enum ActionType
		{
			DPad,
			Buttons,
			Menu
		}

		private Input(GameSettings settings, PlayerIndex playerIndex, string name)
		{
			this.PlayerIndex = playerIndex;
			this.isPressedFuncs = CreateIsPressedFuncs();
			this.cartesianFuncs = CreateCartesianFuncs();
			this.rayFuncs = CreateRayFuncs();
			this.Name = name;
			UpdateTimerLengths(settings);
		}

		public PlayerIndex PlayerIndex { get; private set; }
		public string Name { get; private set; }
		public abstract bool IsConnected { get; }

		protected abstract Dictionary<GameAction, Func<bool>[]> CreateIsPressedFuncs();
		protected virtual Dictionary<GameActionCartesian, Func<Vector2>> CreateCartesianFuncs()
		{
			return new Dictionary<GameActionCartesian, Func<Vector2>>();
		}

		protected virtual Dictionary<GameActionRay, Func<float>> CreateRayFuncs()
		{
			return new Dictionary<GameActionRay, Func<float>>();
		}

		//the function that calculates what game actions the user has done
		public GameAction[] Pressed()
		{
			var curAction = (from mapping in isPressedFuncs
							where mapping.Value.Any(r => r())
							select mapping.Key).ToArray();
			return curAction;
		}



		//this is used by the new linq input
		public bool UpdateState()
		{
			if (isPressedFuncs[GameAction.Pause].Any(item => item()))
			{
				IsActivated = true;
			}
			var disconnected = false;
			var isConnected = IsConnected;
			if (IsActivated && !isConnected)
			{
				disconnected = true;
			}
			if (!isConnected)
			{
				IsActivated = false;
			}
			return disconnected;
		}

		public InputState CalculateInputState(GameTime time)
		{
			return new InputState
			{
				Actions = CalculateActions(time),
				Rays = CalculateRays(time),
				Cartesians = CalculateCartesians(time)
			};
		}

		private IEnumerable<GameAction> CalculateActions(GameTime time)
		{
			var actions = Pressed();
			var actionsPressed = new List<GameAction>();
			foreach (var action in actions)
			{
				if (ActionReady(action, time))
				{
					actionsPressed.Add(action);
				}
			}

			var all = lastPressTimes.Keys.ToArray();
			foreach (var action in all)
			{
				if (!actions.Contains(action))
					ResetPressTime(action);
			}
			return actionsPressed;
		}

		public static Func<Vector2> GetFuncs(PlayerIndex player, Func<GamePadState, Vector2> keypadThumbstick)
		{
			return () => keypadThumbstick(GamePad.GetState(player));
		}
		public static Func<float> GetFuncs(PlayerIndex player, Func<GamePadState, float> keypadTrigger)
		{
			return () => keypadTrigger(GamePad.GetState(player));
		}
		private IEnumerable<Tuple<GameActionRay, float>> CalculateRays(GameTime time)
		{
			return rayFuncs.Select(pair => Tuple.Create(pair.Key, pair.Value())).ToArray();
		}

		private IEnumerable<Tuple<GameActionCartesian, Vector2>> CalculateCartesians(GameTime time)
		{
			return cartesianFuncs.Select(pair => Tuple.Create(pair.Key, pair.Value())).ToArray();
		}

		public class InputState
		{
			public IEnumerable<GameAction> Actions { get; set; }
			public IEnumerable<Tuple<GameActionRay, float>> Rays { get; set; }
			public IEnumerable<Tuple<GameActionCartesian, Vector2>> Cartesians { get; set; }

			public static InputState Combine(IEnumerable<InputState> inputs)
			{
				return new InputState
				{
					Actions = inputs.SelectMany(input => input.Actions),
					Cartesians = inputs
						.SelectMany(input => input.Cartesians.Where(c => c != null))
						.GroupBy(tuple => tuple.Item1)
						.Select(grouping => grouping.Aggregate(
							(left, right) => Tuple.Create(left.Item1, left.Item2 + right.Item2)))
						.ToArray(),
					Rays = inputs
						.SelectMany(input => input.Rays.Where(c => c != null))
						.GroupBy(tuple => tuple.Item1)
						.Select(grouping => grouping.Aggregate(
							(left, right) => Tuple.Create(left.Item1, left.Item2 + right.Item2)))
						.ToArray()
				};
			}
		}

		public bool IsActivated { get; set; }

		void UpdateTimerLengths(GameSettings settings)
		{
			timerLengths = new Dictionary<ActionType, Func<TimeSpan>>();
			timerLengths.Add(ActionType.Buttons,
				() => settings.RotateSpeed
			);
			timerLengths.Add(ActionType.DPad,
				() => settings.MoveSpeed
			);
			timerLengths.Add(ActionType.Menu,
				() => TimeSpan.FromSeconds(1)
			);

			lastPressTimes = new Dictionary<GameAction, TimeSpan>();
		}

		void ResetPressTime(GameAction action)
		{
			SetPressTime(action, TimeSpan.FromMinutes(-1));
		}

		void SetPressTime(GameAction action, TimeSpan time)
		{
			if (!lastPressTimes.ContainsKey(action))
				lastPressTimes.Add(action, time);
			else
				lastPressTimes[action] = time;
		}

		bool ActionReady(GameAction action, GameTime gameTime)
		{
			var lastPressed = GetPressTime(action);
			var timeDiff = timerLengths[GetActionType(action)]();
			if (gameTime.TotalGameTime - lastPressed > timeDiff)
			{
				SetPressTime(action, gameTime.TotalGameTime);
				return true;
			}
			return false;
		}

		TimeSpan GetPressTime(GameAction action)
		{
			if (!lastPressTimes.ContainsKey(action))
				ResetPressTime(action);
			return lastPressTimes[action];
		}

		public ActionType GetActionType(GameAction action)
		{
			switch (action)
			{
				case GameAction.Clockwise:
				case GameAction.CounterClockwise:
				case GameAction.Flip:
				case GameAction.QuickDrop:
				case GameAction.Store:
				case GameAction.ScrollUp:
				case GameAction.ScrollDown:
					return ActionType.Buttons;
				case GameAction.Up:
				case GameAction.Down:
				case GameAction.Left:
				case GameAction.Right:
					return ActionType.DPad;
				case GameAction.Pause:
				case GameAction.Menu:
				case GameAction.Help:
					return ActionType.Menu;
				default:
					throw new NotImplementedException($"The {nameof(GameAction)} {action} was not implemented in {nameof(GetActionType)}");
			}
		}

		private class Keyboard : Flex.Input
		{
			private string keyboardFileName = "keyboard.flexcontrols";
			private Storage storage;

			public Keyboard(GameSettings settings) :
				base(settings, (PlayerIndex)(-1), "Keyboard")
			{
			}

			protected override Dictionary<GameAction, Func<bool>[]> CreateIsPressedFuncs()
			{
				EnsureKeyMappingExists();
				var dictionary = new Dictionary<GameAction, Func<bool>[]>();
				foreach (var bindingSet in inputMapping.KeyboardMappings)
				{
					dictionary.Add(bindingSet.Action, GetIsPressedFuncs(bindingSet.Keys));
				}
				return dictionary;
			}

			public override bool IsConnected
			{
				get { return true; }
			}

			//this is used for serializing the key map
			private static XmlSerializer keyboardMappingSerializer = new XmlSerializer(typeof(InputMappings));
			private InputMappings inputMapping;

			private void EnsureKeyMappingExists()
			{
				inputMapping = new InputMappings();
			}

			//can save a keyboard config to a file
			public void Save(StorageContainer container, string fileName)
			{
				Storage.WriteUserFile(container, fileName, stream =>
				{
					keyboardMappingSerializer.Serialize(stream, inputMapping);
				});
			}

			//creates a pressed check for each of the keys that all correspond to one game action
			private Func<bool>[] GetIsPressedFuncs(Keys[] keys)
			{
				return keys.Select(key => new Func<bool>(() => Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(key))).ToArray();
			}

			private bool IsKeyDown(KeyboardState state, Keys key)
			{
				return state.IsKeyDown(key);
			}
		}

		private class Gamepad : Flex.Input
		{
			public Gamepad(GameSettings settings, PlayerIndex playerIndex) :
				base(settings, playerIndex, "Gamepad " + playerIndex.ToString())
			{
			}

			public override bool IsConnected
			{
				get { return GamePad.GetState(PlayerIndex).IsConnected; }
			}

			protected override Dictionary<GameAction, Func<bool>[]> CreateIsPressedFuncs()
			{
				var dictionary = new Dictionary<GameAction, Func<bool>[]>();
				//if a button needs to be two different things depending on state (like CreditsState), it should be globally checked for first
				dictionary.Add(GameAction.Pause,
					GetIsPressedFuncs(pad => pad.Buttons.Start)
				);
				dictionary.Add(GameAction.Menu,
					GetIsPressedFuncs(pad => pad.Buttons.Back)
				);
				dictionary.Add(GameAction.Down,
					GetIsPressedFuncs(pad => pad.DPad.Down)
				);
				dictionary.Add(GameAction.Left,
					GetIsPressedFuncs(pad => pad.DPad.Left)
				);
				dictionary.Add(GameAction.Right,
					GetIsPressedFuncs(pad => pad.DPad.Right)
				);
				dictionary.Add(GameAction.Up,
					GetIsPressedFuncs(pad => pad.DPad.Up)
				);
				dictionary.Add(GameAction.Clockwise,
					GetIsPressedFuncs(pad => pad.Buttons.A)
				);
				dictionary.Add(GameAction.CounterClockwise,
					GetIsPressedFuncs(pad => pad.Buttons.X)
				);
				dictionary.Add(GameAction.QuickDrop,
					GetIsPressedFuncs(pad => pad.Buttons.Y)
				);
				dictionary.Add(GameAction.Store,
					GetIsPressedFuncs(pad => pad.Buttons.B)
				);
				dictionary.Add(GameAction.Flip,
					GetIsPressedFuncs(pad => pad.Buttons.LeftShoulder, pad => pad.Buttons.RightShoulder)
				);
				return dictionary;
			}

			protected override Dictionary<GameActionCartesian, Func<Vector2>> CreateCartesianFuncs()
			{
				var dictionary = new Dictionary<GameActionCartesian, Func<Vector2>>();
				dictionary.Add(GameActionCartesian.RotationPosition,
					GetCartesianFunc(PlayerIndex, pad => pad.ThumbSticks.Left)
				);
				dictionary.Add(GameActionCartesian.FastMove,
					GetCartesianFunc(PlayerIndex, pad => pad.ThumbSticks.Right)
				);
				return dictionary;
			}

			protected override Dictionary<GameActionRay, Func<float>> CreateRayFuncs()
			{
				var dictionary = new Dictionary<GameActionRay, Func<float>>();
				dictionary.Add(GameActionRay.SlideLeft,
					GetRayFunc(PlayerIndex, pad => pad.Triggers.Left)
				);
				dictionary.Add(GameActionRay.SlideRight,
					GetRayFunc(PlayerIndex, pad => pad.Triggers.Right)
				);
				return dictionary;
			}

			private GamePadState Pad
			{
				get { return GamePad.GetState(PlayerIndex); }
			}

			private Func<bool>[] GetIsPressedFuncs(params Func<GamePadState, ButtonState>[] buttonFuncs)
			{
				var isPressedFuncs = new Func<bool>[buttonFuncs.Length];
				var i = 0;
				foreach (var buttonFunc in buttonFuncs)
				{
					var buttonFuncForLambda = buttonFunc;
					isPressedFuncs[i++] = () => buttonFuncForLambda(Pad) == ButtonState.Pressed;
				}
				return isPressedFuncs;
			}

			public static Func<Vector2> GetCartesianFunc(PlayerIndex player, Func<GamePadState, Vector2> keypadThumbstick)
			{
				return () => keypadThumbstick(GamePad.GetState(player));
			}

			public static Func<float> GetRayFunc(PlayerIndex player, Func<GamePadState, float> keypadTrigger)
			{
				return () => keypadTrigger(GamePad.GetState(player));
			}
		}
	}
}
