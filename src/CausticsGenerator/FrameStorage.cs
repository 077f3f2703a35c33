/*
 * Keeps the frames of the current render in a list whose position equals the frame number, and
 * raises FrameChanged with a frame each time a rendered file is added to it.
 */
using System;
using System.Collections.Generic;

namespace CausticsGeneratorGUI.CausticsGenerator
{
	public class FrameStorage
	{
		public List<AnimationFrame> Frames { get; } = new List<AnimationFrame> ();

		public event Action<AnimationFrame> FrameChanged;

		public void Rebuild (int frameCount)
		{
			// Rebuild raises no event; MainWindowViewModel raises RefreshFramesView after it.
			Frames.Clear ();
			for (int frameNumber = 0; frameNumber < frameCount; frameNumber++)
				Frames.Add (new AnimationFrame (frameNumber));
		}

		public void AddFile (int frameNumber, string fileName)
		{
			// frameNumber is used as an index, so a number at or past the count from the last
			// Rebuild throws ArgumentOutOfRangeException.
			AnimationFrame frame = Frames [frameNumber];
			frame.FileNames.Add (fileName);
			FrameChanged?.Invoke (frame);
		}
	}
}
