/*
 * Holds every setting the renderer is started with. CausticsRenderer turns each public property
 * into a -Name value argument by reflection, so a new public property becomes a new renderer
 * option. Each setter stores its value and calls OnChanged, which raises Changed unless Reset is
 * running.
 */
using System;
using System.IO;

namespace CausticsGeneratorGUI.CausticsGenerator
{
	public class RenderParameters
	{
		/// <summary>
		/// Set only while Reset assigns the defaults, so those assignments raise Changed once at
		/// the end and not once each.
		/// </summary>
		bool resetting;

		public RenderParameters ()
		{
			// No handler can be subscribed yet, so this first Reset raises Changed to no one.
			Reset ();
		}

		public event Action Changed;

		// The width and height of the square image, kept to 16 to 4096.
		public int Width { get; set { field = Math.Clamp (value, 16, 4096); OnChanged (); } }

		/// <summary>
		/// Unlike Width, no range is kept; a count of 0 or less leaves FrameStorage empty after
		/// Rebuild.
		/// </summary>
		public int FrameCount { get; set { field = value; OnChanged (); } }

		public int Resolution { get; set { field = value; OnChanged (); } }

		public int Antialiasing { get; set { field = value; OnChanged (); } }

		public int MotionBlur { get; set { field = value; OnChanged (); } }

		public int SpectralSamples { get; set { field = value; OnChanged (); } }

		public int LightAngle { get; set { field = value; OnChanged (); } }

		public float BackgroundIntensity { get; set { field = value; OnChanged (); } }

		public float Depth { get; set { field = value; OnChanged (); } }

		public float Intensity { get; set { field = value; OnChanged (); } }

		public float AmplitudeFilter { get; set { field = value; OnChanged (); } }

		public float FrequencyFilter { get; set { field = value; OnChanged (); } }

		public float TimeFilter { get; set { field = value; OnChanged (); } }

		public float RefractionSpread { get; set { field = value; OnChanged (); } }

		/// <summary>
		/// Only assigning a new Color raises Changed; changing R, G or B on the current object does
		/// not.
		/// </summary>
		public Color BackgroundColor { get; set { field = value; OnChanged (); } }

		public bool SaveAsBmpOutput { get; set { field = value; OnChanged (); } }

		/// <summary>
		/// MainWindowViewModel sets this back to false before a render while the renderer still
		/// counts as free.
		/// </summary>
		public bool SaveAsHdrOutput { get; set { field = value; OnChanged (); } }

		public bool SaveHeightMapOutput { get; set { field = value; OnChanged (); } }

		public bool SaveNormalMapOutput { get; set { field = value; OnChanged (); } }

		// The output path without a frame number: caustics.bmp is written as caustics_0000.bmp and so on.
		public string OutputFileNameStripped { get; set { field = value; OnChanged (); } }
		// Restores the values of a new instance, and raises Changed once.
		public void Reset ()
		{
			resetting = true;
			Width = 256;
			FrameCount = 25;
			Resolution = 256;
			Antialiasing = 1;
			MotionBlur = 1;
			SpectralSamples = 1;
			LightAngle = 0;
			BackgroundIntensity = 1;
			Depth = 1;
			Intensity = 1;
			AmplitudeFilter = 1;
			FrequencyFilter = 1;
			TimeFilter = 1;
			RefractionSpread = 0.1f;
			// R keeps its default of 0, so the background is 0,40,80, which Color.ToString passes
			// to the renderer as that text.
			BackgroundColor = new Color { G = 40, B = 80 };
			SaveAsBmpOutput = true;
			SaveAsHdrOutput = false;
			SaveHeightMapOutput = false;
			SaveNormalMapOutput = false;
			OutputFileNameStripped = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), "caustics.bmp");
			resetting = false;
			OnChanged ();
		}

		void OnChanged ()
		{
			if (!resetting)
				Changed?.Invoke ();
		}
	}
}
