/*
 * Event data for a dialpad action: the button pressed and a number string. Both are set once in
 * the constructor and exposed read-only.
 */
using System;

namespace RennoZa.Common.Delegates
{
    public class DialpadEventArgs : EventArgs
    {
        private enumDialpadButton dpButton;
        private string strNumber;

        public DialpadEventArgs(enumDialpadButton edb, string sn)
        {
            this.dpButton = edb;
            this.strNumber = sn;
        }

        public enumDialpadButton DpButton
        {
            get { return this.dpButton; }
        }

        public string StrNumber
        {
            get { return this.strNumber; }
        }
    }
}
