/*
 * Three static Hashtables that are reachable program-wide; each stays null until some code assigns
 * it.
 */
using System.Collections;

internal class SharedTables
{
	internal static Hashtable FirstTable;

	internal static Hashtable SecondTable;

	internal static Hashtable ThirdTable;
}
