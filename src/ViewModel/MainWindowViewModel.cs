using System;

using cc = CausticsGeneratorGUI.CausticsGenerator;

namespace CausticsGeneratorGUI.ViewModel
{
	public class MainWindowViewModel
	{
		public MainWindowViewModel ()
		{
			CausticsRenderer.FrameRendered += FrameStorage.AddFile;
		}

		public cc.CausticsRenderer CausticsRenderer { get; } = new cc.CausticsRenderer ();

		public cc.FrameStorage FrameStorage { get; } = new cc.FrameStorage ();

		// Handed to each render, so that the renderer does not ask again.
		public string SerialNumber { get; set; }

		public bool IsFreeVersion { get { return CausticsRenderer.IsFreeVersion; } }

		public event Action RefreshFramesView;

		public event Action ShowNotInThisVersionMessage;

		public void RenderFrame ()
		{
			Render (0, 0);
		}

		public void RenderAnimation ()
		{
			Render (0, CausticsRenderer.Parameters.FrameCount - 1);
		}

		public void StopRendering ()
		{
			CausticsRenderer.Stop ();
		}

		void Render (int firstFrame, int lastFrame)
		{
			// The free version has no HDR output: it is turned off, and the render goes on without it.
			if (IsFreeVersion && CausticsRenderer.Parameters.SaveAsHdrOutput) {
				CausticsRenderer.Parameters.SaveAsHdrOutput = false;
				ShowNotInThisVersionMessage?.Invoke ();
			}

			FrameStorage.Rebuild (CausticsRenderer.Parameters.FrameCount);
			RefreshFramesView?.Invoke ();
			CausticsRenderer.Render (firstFrame, lastFrame, SerialNumber);
		}
	}
}
