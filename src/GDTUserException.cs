using System;

namespace caldeRa
{
    /// <summary>
    /// An error whose message is shown to the user as it is.
    /// </summary>
    public class GDTUserException : Exception
    {
        public GDTUserException(ref String message)
            : base(message)
        {
        }
    }
}
