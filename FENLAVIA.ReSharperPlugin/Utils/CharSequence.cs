/*
 * Holds a character built from a hex string, together with that string. For example, "00e9" parses
 * to 233 and becomes the char with code 233.
 */
using System;
using System.Globalization;

namespace FENLAVIA.ReSharperPlugin.Utils
{
    public struct CharSequence
    {
        private Char value;
        private string hex;

        public CharSequence(string hex)
        {
            value = Convert.ToChar(Int32.Parse(hex, NumberStyles.HexNumber));
            this.hex = hex;

        }

        public char Value
        {
            get { return value; }
        }

        public string Hex
        {
            get { return hex; }
        }
    }
}
