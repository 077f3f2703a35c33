/*
 * Keeps the preview's state: which frame it shows, the playback speed and whether it plays. It
 * passes on FrameStorage changes to the shown frame and steps to the next frame on
 * OnFrameIncrement. While AutoRender is on, it renders frame 0 again after each parameter change.
 */
using System;

using cc = CausticsGeneratorGUI.CausticsGenerator;

namespace CausticsGeneratorGUI.ViewModel
{
	public class PreviewViewModel
	{
		MainWindowViewModel mainViewModel;
		/// <summary>
		/// Starts at 0, the only frame RenderFrame draws, and is not reset when FrameStorage is
		/// rebuilt.
		/// </summary>
		int shownFrameNumber;

		public PreviewViewModel (MainWindowViewModel mainViewModel)
		{
			this.mainViewModel = mainViewModel;
			mainViewModel.FrameStorage.FrameChanged += FrameStorage_FrameChanged;
			mainViewModel.CausticsRenderer.Parameters.Changed += Parameters_Changed;
		}

		public event Action<int> FramesPerSecondChanged;

		public event Action<bool> IsPlayingChanged;

		// Raised with the frame that the preview shows.
		public event Action<cc.AnimationFrame> FrameChanged;

		// While it is on, each change of the parameters renders the preview frame again.
		public bool AutoRender { get; set; }

		/// <summary>
		/// The initial 25 is stored without going through the setter, so FramesPerSecondChanged is
		/// first raised on a later assignment, even one of the same value.
		/// </summary>
		public int FramesPerSecond { get; set { field = value; FramesPerSecondChanged?.Invoke (value); } } = 25;

		public bool IsPlaying { get; set { field = value; IsPlayingChanged?.Invoke (value); } }

		public void OnFrameIncrement ()
		{
			// With 25 frames, 24 wraps to 0; an empty FrameStorage makes the modulo divide by
			// zero, so a render must have rebuilt it first.
			shownFrameNumber = (shownFrameNumber + 1) % mainViewModel.FrameStorage.Frames.Count;
			FrameChanged?.Invoke (mainViewModel.FrameStorage.Frames [shownFrameNumber]);
		}

		void FrameStorage_FrameChanged (cc.AnimationFrame frame)
		{
			// Files for any other frame are not shown until the preview steps to that frame.
			if (frame.FrameNumber == shownFrameNumber)
				FrameChanged?.Invoke (frame);
		}

		void Parameters_Changed ()
		{
			if (AutoRender) {
				mainViewModel.StopRendering ();
				// RenderFrame also rebuilds FrameStorage, so frames from an animation already
				// rendered are cleared from the table.
				mainViewModel.RenderFrame ();
			}
		}
	}
}
