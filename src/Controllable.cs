/*
 * Base for objects driven by an InputState. ProcessInputState passes the ray values, then the
 * cartesian values, then the discrete actions to virtual hooks that subclasses override. It
 * returns the game mode that the actions pick. Every hook does nothing by default, and
 * ProcessAction returns NoAction.
 */
using System.Collections.Generic;
using System;
using static Quaronix.Flex.Input;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public abstract class Controllable : IControllable
    {
        private Dictionary<GameActionCartesian, System.Action<Vector2>> cartesianMapping;
        private Dictionary<GameActionRay, System.Action<float>> rayMapping;

        public GameMode ProcessInputState(InputState inputState)
        {
            // Analogue inputs are applied before the actions, so movement in a frame is handled
            // before any mode change that the same frame's actions produce.
            ProcessRays(inputState.Rays);

            ProcessCartesians(inputState.Cartesians);

            return ProcessActions(inputState.Actions);
        }

        /// <summary>
        /// The last action that returns a mode other than NoAction wins. For example, results Menu,
        /// NoAction, Pause give Pause. Null or empty actions give NoAction.
        /// </summary>
        protected virtual GameMode ProcessActions(IEnumerable<GameAction> actions)
        {
            var gameMode = GameMode.NoAction;
            if (actions != null)
            {
                foreach (GameAction action in actions)
                {
                    var thisMode = ProcessAction(action);
                    if (thisMode != GameMode.NoAction)
                    {
                        gameMode = thisMode;
                    }
                }
            }
            return gameMode;
        }

        protected void ProcessRays(IEnumerable<Tuple<GameActionRay, float>> rays)
        {
            if (rays != null)
            {
                foreach (var item in rays)
                {
                    ProcessRay(item.Item1, item.Item2);
                }
            }
        }

        protected void ProcessCartesians(IEnumerable<Tuple<GameActionCartesian, Vector2>> cartesians)
        {
            if (cartesians != null)
            {
                foreach (var item in cartesians)
                {
                    ProcessCartesian(item.Item1, item.Item2);
                }
            }
        }

        protected virtual GameMode ProcessAction(GameAction action) { return GameMode.NoAction; }

        protected virtual void ProcessCartesian(GameActionCartesian action, Vector2 cartesian) { }

        protected virtual void ProcessRay(GameActionRay action, float ray) { }
    }
}
