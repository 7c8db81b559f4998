/*
 * An exception that always carries the fixed message "Invalid Parameter".
 */
using System;

namespace SevenZip
{
    class InvalidParamException : Exception
    {
        public InvalidParamException() : base( "Invalid Parameter" ) { }
    }
}
