/*
 * Defines a callback that judges a dictionary of named Parameter objects and returns a bool.
 */
using System.Collections.Generic;

namespace PulginModelLib
{
    public delegate bool CheckParameterDelegate(Dictionary<string, Parameter> parameters);
}
