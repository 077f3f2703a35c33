/*
 * Holds one frame's number and the paths of the files the renderer reported for it, in the order
 * FrameStorage.AddFile received them.
 */
using System;
using System.Collections.Generic;

namespace CausticsGeneratorGUI.CausticsGenerator
{
	public class AnimationFrame
	{
		public AnimationFrame (int frameNumber)
		{
			FrameNumber = frameNumber;
		}

		public int FrameNumber { get; }

		public List<string> FileNames { get; } = new List<string> ();
	}
}
