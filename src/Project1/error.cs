/*
 * Groups the data for one message box from XNA GamerServices: the player, title, text, button
 * labels, icon, two flags and an asynchronous result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;

namespace Hotel_Danger
{
    public class error
    {
        public bool Show;
        public bool Requested;
        public PlayerIndex Player;
        public string Title;
        public string Text;
        public List<string> Buttons;
        public MessageBoxIcon Alert;
        public IAsyncResult Result;
    }
}
