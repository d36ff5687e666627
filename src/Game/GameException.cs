/*
 * Exception thrown by the command checks, carrying a message and optionally an inner cause.
 */
using System;

namespace Game
{
    public class GameException : Exception
    {
        public GameException(string message) : base(message)
        {

        }

        public GameException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
