using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CausticsGeneratorGUI.CausticsGenerator
{
	// Renders frames with the command-line renderer beside the program, one render at a time.
	public class CausticsRenderer
	{
		Process process;

		public RenderParameters Parameters { get; } = new RenderParameters ();

		// True until the renderer accepts a serial number.
		public bool IsFreeVersion { get; private set; } = true;

		public event EventHandler<Process> AskForSerial;

		// Raised with the frame number and the file that the renderer wrote for it.
		public event Action<int, string> FrameRendered;

		public void Render (int firstFrame, int lastFrame, string serialNumber)
		{
			Stop ();

			List<string> arguments = typeof (RenderParameters).GetProperties ()
				.SelectMany (property => new string[] { "-" + property.Name, Convert.ToString (property.GetValue (Parameters), CultureInfo.InvariantCulture) }).ToList ();
			arguments.AddRange (new string[] { "-first", firstFrame.ToString (), "-last", lastFrame.ToString () });
			if (serialNumber != null)
				arguments.AddRange (new string[] { "-serial", serialNumber });
			ProcessStartInfo startInfo = new ProcessStartInfo (Path.Combine (AppContext.BaseDirectory, "CausticsEngine"), arguments);
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;

			Process renderProcess = new Process ();
			renderProcess.StartInfo = startInfo;
			// Output arrives on another thread; each line is handled on the main thread.
			renderProcess.OutputDataReceived += (object sender, DataReceivedEventArgs e) => {
				if (e.Data != null)
					SystemAbstraction.RunOnUiThread (delegate {
						HandleOutput (renderProcess, e.Data);
					});
			};
			renderProcess.Start ();
			renderProcess.BeginOutputReadLine ();
			process = renderProcess;
		}

		public void Stop ()
		{
			if (process != null && !process.HasExited)
				process.Kill ();
			process = null;
		}

		public void SendSerialNumber (Process process, string serialNumber)
		{
			process.StandardInput.WriteLine (serialNumber);
		}

		void HandleOutput (Process renderProcess, string line)
		{
			// What a stopped render printed last is dropped.
			if (renderProcess != process)
				return;
			Console.WriteLine ("renderer: {0}", line);

			Match rendered = Regex.Match (line, @"^Rendered frame (\d+): (.*)$");
			if (line == "Enter serial number:")
				AskForSerial?.Invoke (this, renderProcess);
			else if (line == "Serial number accepted")
				IsFreeVersion = false;
			else if (rendered.Success)
				FrameRendered?.Invoke (int.Parse (rendered.Groups [1].Value), rendered.Groups [2].Value);
		}
	}
}
