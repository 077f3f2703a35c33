// A plain stand-in of the caustics renderer that the real program ships: it draws flat bitmaps and refuses every serial.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CausticsEngine
{
	class Program
	{
		static void Main (string[] args)
		{
			// The arguments come as pairs: -Name value.
			Dictionary<string, string> arguments = new Dictionary<string, string> ();
			for (int i = 0; i + 1 < args.Length; i += 2)
				arguments [args [i].Substring (1)] = args [i + 1];

			if (!arguments.ContainsKey ("serial")) {
				Console.WriteLine ("Enter serial number:");
				Console.ReadLine ();
			}
			Console.WriteLine ("Serial number not accepted: free version");

			int width = int.Parse (arguments ["Width"]);
			float intensity = float.Parse (arguments ["BackgroundIntensity"], CultureInfo.InvariantCulture);
			byte[] color = arguments ["BackgroundColor"].Split (',').Select (component => (byte)Math.Min (255, int.Parse (component) * intensity)).ToArray ();
			string outputFileName = arguments ["OutputFileNameStripped"];
			string stem = Path.Combine (Path.GetDirectoryName (outputFileName), Path.GetFileNameWithoutExtension (outputFileName));

			for (int frame = int.Parse (arguments ["first"]); frame <= int.Parse (arguments ["last"]); frame++) {
				if (bool.Parse (arguments ["SaveAsBmpOutput"]))
					WriteBitmap (stem, frame, width, color);
				if (bool.Parse (arguments ["SaveHeightMapOutput"]))
					WriteBitmap (stem + "_height", frame, width, new byte[] { 128, 128, 128 });
				if (bool.Parse (arguments ["SaveNormalMapOutput"]))
					WriteBitmap (stem + "_normal", frame, width, new byte[] { 128, 128, 255 });
			}
		}

		static void WriteBitmap (string stem, int frame, int width, byte[] color)
		{
			string path = String.Format ("{0}_{1:D4}.bmp", stem, frame);
			// Rows are stored bottom up, blue, green, red, and padded to four bytes.
			int rowSize = (width * 3 + 3) / 4 * 4;
			byte[] row = new byte[rowSize];
			for (int x = 0; x < width; x++)
				for (int component = 0; component < 3; component++)
					row [x * 3 + component] = color [2 - component];
			using (BinaryWriter writer = new BinaryWriter (File.Create (path))) {
				writer.Write (new byte[] { (byte)'B', (byte)'M' });
				foreach (int field in new int[] { 54 + rowSize * width, 0, 54, 40, width, width, 24 << 16 | 1, 0, rowSize * width, 0, 0, 0, 0 })
					writer.Write (field);
				for (int y = 0; y < width; y++)
					writer.Write (row);
			}
			Console.WriteLine ("Rendered frame {0}: {1}", frame, path);
		}
	}
}
