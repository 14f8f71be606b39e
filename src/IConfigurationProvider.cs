/*
 * Contract exposing a settable sequence of Type values and a settable boolean flag.
 */
using System;
using System.Collections.Generic;

namespace TelnoRo.WebStack.Modules.Container
{
    public interface IConfigurationProvider
    {
        IEnumerable<Type> ActiveTypes { get; set; }
        bool AutoDiscover { get; set; }
    } 
}
