using System;

namespace Quaronix.Flex {
    /// <summary>
    /// Used where an exception has to carry a message string.
    /// </summary>
    public class MessageException : Exception {
        public MessageException(string message)
            : base(message) {
            // I need the 'message' constructor.
            // WP7 doesn't give it to me, so I've created my own message exception.
            // It's basically an InvalidOperation exception specifically because 
            // I need the message constructor.
        }
    }
}
