/*
 * An exception that always carries the fixed message "Data Error".
 */
using System;

namespace SevenZip
{
    class DataErrorException : Exception
    {
        public DataErrorException() : base( "Data Error" ) { }
    }
}
