/*
 * Static SortedList shared by all; each construction replaces it with an empty one.
 */
using System.Collections;
class config_reader
{
	public static System.Collections.SortedList Name;

	public config_reader()
	{
		Name = new System.Collections.SortedList();
	}
}
