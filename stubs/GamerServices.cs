// Stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, the console's guide and sign-in
// service, which MonoGame does not have. There is no guide overlay: a message box is written to the
// console and completes at once as dismissed without a choice. The marketplace licence stays in
// force: the game always runs as the trial and the marketplace sells nothing. Only the members the
// game calls are here.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public static class Guide
    {
        /// <summary>
        /// A box closes before the call that opened it returns, so none is ever left open.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing is ever bought here, so this stays true.
        /// </summary>
        public static bool IsTrialMode { get; private set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing can be bought here.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + Environment.NewLine + text);
            return CompletedResult.Complete(null, callback, state);
        }

        /// <summary>
        /// The index of the button chosen, or null when the box was dismissed without one.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((CompletedResult)result).Value;
        }
    }
}
