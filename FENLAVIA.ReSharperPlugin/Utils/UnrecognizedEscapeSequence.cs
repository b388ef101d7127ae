/*
 * Exception that stores a message with a position and a length, read back through its properties;
 * StringLiteralUtil.GetValueSafety catches it and returns null.
 */
using System;

namespace FENLAVIA.ReSharperPlugin.Utils
{
    class UnrecognizedEscapeSequence : Exception
    {
        private readonly int position_;
        private readonly int length_;

        public UnrecognizedEscapeSequence(string message, int position, int length) :
            base(message)
        {
            position_ = position;
            length_ = length;
        }

        public int Position
        {
            get
            {
                return position_;
            }
        }

        public int Length
        {
            get
            {
                return length_;
            }
        }
    }
}
