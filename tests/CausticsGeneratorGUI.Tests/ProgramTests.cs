/*
 * Runs the built GUI program as a child process and drives it through text gestures on standard
 * input, then checks what it prints and the files it writes. Each line of input is one gesture: a
 * button action ending in a colon, a control name and value, "show", or "sleep" with a count. The
 * window tests cover the licence sheet, modal sheets, clamping, reset and folder picking. The
 * render tests each write into a fresh temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Xunit;

namespace CausticsGeneratorGUI.Tests
{
	static class Program
	{
		// Starts the built program as the README does, types the gestures and returns what it printed.
		public static string Run (string gestures)
		{
			// The project path climbs five folders from the test output folder, so it only
			// resolves because the working directory is set to AppContext.BaseDirectory below;
			// --no-build needs the program already built.
			ProcessStartInfo startInfo = new ProcessStartInfo ("dotnet", "run --no-build --project ../../../../../src");
			startInfo.WorkingDirectory = AppContext.BaseDirectory;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			using (Process process = Process.Start (startInfo)) {
				process.StandardInput.Write (gestures);
				// Closing input gives the program end of input once every gesture is sent, so it
				// can finish and ReadToEnd can return.
				process.StandardInput.Close ();
				return process.StandardOutput.ReadToEnd ();
			}
		}
	}

	public class WindowTests
	{
		[Fact]
		public void StartShowsTheLicenceAndAcceptingItIsRecorded ()
		{
			// Splitting at the licence sheet's close puts output from before acceptance in
			// shown[0] and from after it in shown[1].
			string[] shown = Program.Run ("show\nAcceptClicked:\nshow\n").Split ("sheet closed: LicenseAgreementViewController\n");
			Assert.StartsWith ("sheet: LicenseAgreementViewController\n", shown [0]);
			Assert.Contains ("DepthLabel: Depth: 1\n", shown [0]);
			Assert.DoesNotContain ("LicenseAccepted", shown [0]);
			Assert.Contains ("user default CausticsGenerator.LicenseAccepted = 1\n", shown [1]);
		}

		[Fact]
		public void DecliningTheLicenceEndsTheProgram ()
		{
			// After declining, the second "show" must print nothing, so the sheet line is the
			// whole output.
			Assert.Equal ("sheet: LicenseAgreementViewController\n", Program.Run ("DeclineClicked:\nshow\n"));
		}

		[Fact]
		public void PlayOpensTheModalRestrictionSheet ()
		{
			string output = Program.Run ("AcceptClicked:\nPlayPreviewClicked:\nResetClicked:\nOkClicked:\n");
			// While the restriction sheet is open, ResetClicked: is expected to be refused, and
			// OkClicked: closes the sheet.
			Assert.EndsWith ("sheet: VersionRestrictionsViewController\nrefused: nothing here is connected to ResetClicked:\nsheet closed: VersionRestrictionsViewController\n", output);
		}

		[Fact]
		public void ImageSizeIsClampedAndResetRestoresTheDefaults ()
		{
			// Size 5 is expected to become 16 and 5000 to become 4096; after reset, the size reads
			// 256 and the path returns to caustics.bmp in the user's home folder.
			string output = Program.Run ("AcceptClicked:\nImageSizeTextField 5\nshow\nImageSizeTextField 5000\nFilePathTextField /x.bmp\nshow\nResetClicked:\nshow\n");
			Assert.Contains ("ImageSizeTextField: 16\n", output);
			Assert.Contains ("ImageSizeTextField: 4096\n", output);
			Assert.Contains ("ImageSizeTextField: 256\n", output);
			Assert.Contains ("FilePathTextField: " + Environment.GetFolderPath (Environment.SpecialFolder.UserProfile) + "/caustics.bmp\n", output);
		}

		[Fact]
		public void PickingAFolderKeepsTheFileName ()
		{
			string folder = Directory.CreateTempSubdirectory ().FullName;
			// The first pick answers a folder, so out.bmp moves into it; the second answers an
			// empty line and keeps that path; the third answers a full file path.
			string output = Program.Run ("AcceptClicked:\nFilePathTextField /a/out.bmp\nPickOutputFileClicked:\n" + folder + "\nPickOutputFileClicked:\n\nshow\nPickOutputFileClicked:\n/b.bmp\nshow\n");
			Assert.Contains ("FilePathTextField: " + folder + "/out.bmp\n", output);
			Assert.Contains ("FilePathTextField: /b.bmp\n", output);
		}
	}

	public class RenderTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own empty temporary
		/// folder.
		/// </summary>
		string folder = Directory.CreateTempSubdirectory ().FullName;

		string Render (string gestures)
		{
			// Every render accepts the licence first, then writes a.bmp into the test folder at
			// size 16.
			return Program.Run ("AcceptClicked:\nFilePathTextField " + folder + "/a.bmp\nImageSizeTextField 16\n" + gestures);
		}

		[Fact]
		public void RenderFrameWritesTheWindowsSizeColourAndOutputs ()
		{
			string output = Render ("BackgroundColorWell 1,0.5,0\nColorMultiplierTextField 0.5\nNormalMapCheck on\nRenderFrameClicked:\nsleep 2\nSerialNumberTextField 1234\nAcceptClicked:\nsleep 2\nshow\n");
			byte[] bitmap = File.ReadAllBytes (Path.Combine (folder, "a_0000.bmp"));
			// In a BMP the width is stored at byte 18 and, with a 54-byte header, pixels start at
			// byte 54 in blue, green, red order.
			Assert.Equal (16, BitConverter.ToInt32 (bitmap, 18));
			Assert.Equal (new byte[] { 0, 63, 127 }, bitmap [54..57]);
			Assert.Contains ("renderer: Serial number not accepted: free version\n", output);
			Assert.Contains (String.Format ("  0: {0}/a_0000.bmp, {0}/a_normal_0000.bmp\n", folder), output);
			Assert.Contains (String.Format ("PreviewImageView: {0}/a_0000.bmp\n", folder), output);
		}

		[Fact]
		public void RenderAnimationFromTheMenuFillsTheFramesTable ()
		{
			string output = Render ("FrameCountTextField 3\nrenderAnimation:\nsleep 2\nSerialNumberTextField 1\nAcceptClicked:\nsleep 2\nshow\n");
			// Order sorts the names, so the check does not depend on the order the directory
			// listing returns.
			Assert.Equal (new string[] { "a_0000.bmp", "a_0001.bmp", "a_0002.bmp" }, Directory.GetFiles (folder).Select (Path.GetFileName).Order ());
			Assert.Contains (String.Format ("FramesTableView: 3 rows\n  0: {0}/a_0000.bmp\n  1: {0}/a_0001.bmp\n  2: {0}/a_0002.bmp\n", folder), output);
		}

		[Fact]
		public void StopEndsTheRender ()
		{
			string output = Render ("RenderFrameClicked:\nsleep 2\nCancelClicked:\nStopRenderClicked:\n");
			// Waits a second before checking that stopping left no file in the folder.
			Thread.Sleep (1000);
			Assert.Contains ("sheet closed: EnterSerialViewController\n", output);
			Assert.Empty (Directory.GetFiles (folder));
		}

		[Fact]
		public void AutoRenderRendersWhenASliderMoves ()
		{
			// shown[0] covers output before auto render is switched on, and shown[1] covers output
			// after it.
			string[] shown = Render ("DepthSlider 2\nsleep 2\nshow\nAutoRenderCheckBox\nDepthSlider 3\nsleep 2\nCancelClicked:\nStopRenderClicked:\n").Split ("DepthLabel: Depth: 2\n");
			Assert.DoesNotContain ("EnterSerialViewController", shown [0]);
			Assert.Contains ("sheet: EnterSerialViewController\n", shown [1]);
		}

		[Fact]
		public void HighDynamicCausticsAreRestrictedAndMotionBlurKept ()
		{
			string output = Render ("MotionBlurComboBox 5\nHighDynamicCausticsCheck on\nRenderFrameClicked:\nOkClicked:\nsleep 2\nCancelClicked:\nStopRenderClicked:\nshow\n");
			Assert.Contains ("sheet closed: VersionRestrictionsViewController\nrenderer: Enter serial number:\n", output);
			Assert.Contains ("HighDynamicCausticsCheck: High dynamic caustics off\n", output);
			Assert.Contains ("MotionBlurComboBox: 32 (", output);
		}
	}
}
