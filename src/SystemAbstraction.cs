/*
 * Queues an action on the main thread and returns at once; CausticsRenderer uses it for renderer
 * output that is read on another thread.
 */
using System;

using AppKit;

namespace CausticsGeneratorGUI
{
	public static class SystemAbstraction
	{
		public static void RunOnUiThread (Action action)
		{
			NSApplication.SharedApplication.BeginInvokeOnMainThread (action);
		}
	}
}
