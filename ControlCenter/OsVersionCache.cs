/*
 * Holds one process-wide static map from string keys to integer values.
 */
using System.Collections.Generic;

internal class OsVersionCache
{
    internal static Dictionary<string, int> Registers;
}
