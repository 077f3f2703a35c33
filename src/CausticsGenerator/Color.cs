using System;

namespace CausticsGeneratorGUI.CausticsGenerator
{
	// A colour with components from 0 to 255.
	public class Color
	{
		public int R { get; set; }

		public int G { get; set; }

		public int B { get; set; }

		public override string ToString ()
		{
			return String.Format ("{0},{1},{2}", R, G, B);
		}
	}
}
