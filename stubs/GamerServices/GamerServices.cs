//Stand-in for Xbox LIVE (XNA's Microsoft.Xna.Framework.GamerServices), which only an Xbox has.
//It answers as a machine with no LIVE would: no profile is signed in, the game is in trial
//mode (unpaid), no marketplace is reachable, and a message box is written to standard output
//and completes at once with its first button.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        //Never shown but when a test's own call opens it: the message box completes at once
        public static bool IsVisible { get; set; }

        //Unpaid; only a test's own call may set it otherwise
        public static bool IsTrialMode { get; set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace for player " + player + ": no marketplace is reachable.");
        }

        /// <summary>
        /// Unlike XNA, which throws GuideAlreadyVisibleException while the guide shows, this stub
        /// ignores IsVisible and never sets it.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text + " [" + string.Join("] [", buttons) + "]");
            Task<int?> result = Task.FromResult<int?>(0);
            if (callback != null)
                callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent;
    }

    public class SignedInGamer
    {
        public bool IsSignedInToLive;
        public GamerPrivileges Privileges = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        //No profile is signed in
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }
}
