/*
 * Event payload that carries a hub menu member and a command link member.
 */
using System;
using NorlaLia.Model;

namespace NorlaLia.Core
{
    public class MenuMemberEventArgs : EventArgs
    {
        public MenuMember Hub { get; set; }

        public MenuMember CommandLink { get; set; }
    }
}
