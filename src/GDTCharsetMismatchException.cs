/*
 * Exception that stores the integer charset code passed to its constructor.
 */
using System;

namespace caldeRa
{
    public class GDTCharsetMismatchException : Exception
    {
        public int charsetUsedInFile;

        public GDTCharsetMismatchException(int charsetUsedInFile)
        {
            this.charsetUsedInFile = charsetUsedInFile;
        }
    }
}
