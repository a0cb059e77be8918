/*
 * Global hashtable shared through a static field, null until some code assigns it.
 */
using System.Collections;

internal class SharedCache
{
    internal static System.Collections.Hashtable Entries;
}
