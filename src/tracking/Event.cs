/*
 * Configuration of one tracking event: its id, enabled channels and parameter names.
 */
using System.Collections.Generic;

namespace tracking
{
	public class Event
	{
		public ID id;
		public bool[] channels = new bool[(int)Channel._END];
		public List<string> parameters = new List<string>();

		public Event()
		{
		}
	}
}
