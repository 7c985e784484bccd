/*
 * Dictionary from ID to DatabaseEntry, with no added behaviour.
 */
using System.Collections.Generic;

internal class DatabaseTable : Dictionary<ID, DatabaseEntry> 
{
    public DatabaseTable() : base() { }
}
