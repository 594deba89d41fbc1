/*
 * Lists network categories; Unknown, being first, is the default value.
 */
using System;

namespace NetworkDiagnosticsPL.Converter
{
    public enum NetworkCategory
    {
        Unknown,
        Public,
        Home,
        Work,
        Private
    }
}
