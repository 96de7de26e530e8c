// Stand-in for the Sodalite library's wrist menu: not Sodalite, only the members that src/ calls,
// and Click, by which the wrist menu (the host) presses a button.
using System;
using System.Collections.Generic;

namespace Sodalite
{
    public class ButtonClickEventArgs : EventArgs { }

    public delegate void ButtonClickEvent(object sender, ButtonClickEventArgs args);
}

namespace Sodalite.Api
{
    public static class WristMenuAPI
    {
        public static readonly List<WristMenuButton> Buttons = new List<WristMenuButton>();
    }

    public class WristMenuButton
    {
        private readonly ButtonClickEvent clicked;

        public WristMenuButton(string text, ButtonClickEvent clickAction)
        {
            Text = text;
            clicked = clickAction;
        }

        public string Text { get; }

        /// <summary>[host] The player presses the button.</summary>
        public void Click() => clicked(this, new ButtonClickEventArgs());
    }
}
