/*
 * Base event data naming the changed property; several argument classes extend it.
 */
using System;

namespace ManageMySoftwareAPI
{
    public class PropertyChangedArgs:EventArgs
    {
        public string PropertyName { get; set; }
    }
}
