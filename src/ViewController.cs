/*
 * Connects a macOS window to a caustics-rendering document: once the document is assigned as the
 * represented object, the controller takes its main and preview view models and subscribes to
 * their events. It also wires every control so that edits are written straight into the renderer's
 * Parameters. Parameter values flow into the controls through UpdateParametersInGUI, and flow back
 * through one event handler per control. Frame list refreshes, preview frame changes and
 * play-state changes arrive as view model events. Storyboard segues show the serial, license and
 * version-restriction sheets, and PrepareForSegue hooks up their accept handlers.
 */
using System;
using System.Linq;
using System.Threading;

using Foundation;
using AppKit;

using cc = CausticsGeneratorGUI.CausticsGenerator;
using vm = CausticsGeneratorGUI.ViewModel;
using System.IO;

namespace CausticsGeneratorGUI
{
	/// <summary>
	/// Registered under this name so the storyboard can create the controller through the IntPtr
	/// constructor; it is not usable until RepresentedObject has been set to a Document.
	/// </summary>
	[Register ("ViewController")]
	public class ViewController : NSViewController
	{
		//
		// Private fields
		//
		vm.MainWindowViewModel mainViewModel;
		/// <summary>
		/// Both view models come from the Document in InitializeDocument, and every handler below
		/// reads them, so they are null until that has run.
		/// </summary>
		vm.PreviewViewModel previewViewModel;

		/// <summary>
		/// Built from the main view model and shared by the table's data source and its delegate,
		/// so both see the same frame list.
		/// </summary>
		FramesTableDataSource framesTableDataSource;
		/// <summary>
		/// Drives preview playback; its Elapsed event fires on a thread-pool thread, which is why
		/// the handler hops to the UI thread. Its Enabled flag is the only play state this
		/// controller reads.
		/// </summary>
		System.Timers.Timer previewAnimationTimer = new System.Timers.Timer ();

		/// <summary>
		/// The label captions loaded from the storyboard, captured once so each refresh can write
		/// "caption: value" without stacking numbers onto earlier text.
		/// </summary>
		string depthLabelText;
		string intensityLabelText;
		string amplitudeFilterLabelText;
		string frequencyFilterLabelText;
		string timeFilterLabelText;
		string refractionSpreadLabelText;
		string lightAngleLabelText;

		/// <summary>
		/// User-defaults key and value stored when the license sheet is accepted.
		/// </summary>
		static readonly string licenseAcceptedKey = "CausticsGenerator.LicenseAccepted";
		static readonly int licenseAcceptId = 1;

		/// <summary>
		/// The process that raised AskForSerial, kept until the serial sheet is accepted so the
		/// entered number can be sent back to that same process.
		/// </summary>
		System.Diagnostics.Process askForSerialProcess;

		//
		// Delegated actions
		//
		[Export ("renderFrame:")]
		public void renderFrame (NSObject sender)
		{
			// Menu-bar target; unlike RenderFrameClicked it does not stop a render in progress
			// first.
			mainViewModel.RenderFrame ();
		}

		[Export ("renderAnimation:")]
		public void renderAnimation (NSObject sender)
		{
			mainViewModel.RenderAnimation ();
		}

		[Export ("stopRendering:")]
		public void stopRendering (NSObject sender)
		{
			mainViewModel.StopRendering ();
		}

		//
		// Getters
		//
		bool IsPlaying {
			// Playing is judged from the timer, not from previewViewModel.IsPlaying, so the two
			// can differ when playback is requested but the timer never starts.
			get { return previewAnimationTimer.Enabled; }
		}

		bool IsStopped {
			get { return !previewAnimationTimer.Enabled; }
		}

		//
		// View and ViewModel binding
		//
		void UpdateFramesViewList ()
		{
			FramesTableView.ReloadData ();
		}

		/// <summary>
		/// The changed frame is ignored; the whole table is reloaded, which also covers rows whose
		/// index has shifted.
		/// </summary>
		void UpdateFramesView (cc.AnimationFrame frame)
		{
			FramesTableView.ReloadData ();
		}

		void PreviewViewModel_FrameChanged (cc.AnimationFrame frame)
		{
			// Only the first output file of a frame is shown; a frame with no files leaves the
			// previous image in place.
			if (frame.FileNames.Count > 0)
				PreviewImageView.Image = new NSImage (frame.FileNames [0]);
		}

		/// <summary>
		/// Copies every renderer parameter into its control and then refreshes the slider labels.
		/// It must run after the label captions are captured, because UpdateTextInGUI overwrites
		/// those labels.
		/// </summary>
		void UpdateParametersInGUI ()
		{
			AutoRenderCheckBox.State = previewViewModel.AutoRender ? NSCellStateValue.On : NSCellStateValue.Off;
			FpsTextField.NIntValue = previewViewModel.FramesPerSecond;
			// The FPS field can be edited only in the full version.
			FpsTextField.Enabled = !mainViewModel.IsFreeVersion;
			ImageSizeTextField.NIntValue = mainViewModel.CausticsRenderer.Parameters.Width;
			FrameCountTextField.NIntValue = mainViewModel.CausticsRenderer.Parameters.FrameCount;
			ResolutionTextField.NIntValue = mainViewModel.CausticsRenderer.Parameters.Resolution;

			// Maps the power-of-two sample count to a list index, for example 8 selects item 3. A
			// value not in the list leaves the current selection as it is.
			switch (mainViewModel.CausticsRenderer.Parameters.Antialiasing) {
			case 1:
				OversamplingComboBox.SelectItem (0);
				break;
			case 2:
				OversamplingComboBox.SelectItem (1);
				break;
			case 4:
				OversamplingComboBox.SelectItem (2);
				break;
			case 8:
				OversamplingComboBox.SelectItem (3);
				break;
			case 16:
				OversamplingComboBox.SelectItem (4);
				break;
			}

			// Same mapping as oversampling, extended to 64, which selects item 6.
			switch (mainViewModel.CausticsRenderer.Parameters.MotionBlur) {
			case 1:
				MotionBlurComboBox.SelectItem (0);
				break;
			case 2:
				MotionBlurComboBox.SelectItem (1);
				break;
			case 4:
				MotionBlurComboBox.SelectItem (2);
				break;
			case 8:
				MotionBlurComboBox.SelectItem (3);
				break;
			case 16:
				MotionBlurComboBox.SelectItem (4);
				break;
			case 32:
				MotionBlurComboBox.SelectItem (5);
				break;
			case 64:
				MotionBlurComboBox.SelectItem (6);
				break;
			}

			// Parameters hold 0–255 integer channels while NSColor takes 0–1 floats, so each
			// channel is divided by 255; alpha is always opaque.
			BackgroundColorWell.Color = NSColor.FromRgba (
				mainViewModel.CausticsRenderer.Parameters.BackgroundColor.R / 255f,
				mainViewModel.CausticsRenderer.Parameters.BackgroundColor.G / 255f,
				mainViewModel.CausticsRenderer.Parameters.BackgroundColor.B / 255f,
				1);
			// The text field and the stepper both show BackgroundIntensity and are kept in step by
			// their handlers below.
			ColorMultiplierTextField.StringValue = mainViewModel.CausticsRenderer.Parameters.BackgroundIntensity.ToString ();
			ColorMultiplierStepper.FloatValue = mainViewModel.CausticsRenderer.Parameters.BackgroundIntensity;

			BitmapCausticsCheck.State = mainViewModel.CausticsRenderer.Parameters.SaveAsBmpOutput ? NSCellStateValue.On : NSCellStateValue.Off;
			HighDynamicCausticsCheck.State = mainViewModel.CausticsRenderer.Parameters.SaveAsHdrOutput ? NSCellStateValue.On : NSCellStateValue.Off;
			HeightMapCheck.State = mainViewModel.CausticsRenderer.Parameters.SaveHeightMapOutput ? NSCellStateValue.On : NSCellStateValue.Off;
			NormalMapCheck.State = mainViewModel.CausticsRenderer.Parameters.SaveNormalMapOutput ? NSCellStateValue.On : NSCellStateValue.Off;

			FilePathTextField.StringValue = mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped;

			DepthSlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.Depth;
			IntensitySlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.Intensity;
			AmplitudeSlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.AmplitudeFilter;
			FrequencySlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.FrequencyFilter;
			TimeFilterSlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.TimeFilter;

			// Zero and any unlisted value fall to index 0. The write-back handler turns index 0
			// into 1, so a stored 0 reads as item 0 but is saved again as 1.
			switch (mainViewModel.CausticsRenderer.Parameters.SpectralSamples) {
			default:
			case 0:
				SpectralSamplesComboBox.SelectItem (0);
				break;
			case 3:
				SpectralSamplesComboBox.SelectItem (1);
				break;
			case 5:
				SpectralSamplesComboBox.SelectItem (2);
				break;
			case 10:
				SpectralSamplesComboBox.SelectItem (3);
				break;
			case 20:
				SpectralSamplesComboBox.SelectItem (4);
				break;
			case 40:
				SpectralSamplesComboBox.SelectItem (5);
				break;
			case 80:
				SpectralSamplesComboBox.SelectItem (6);
				break;
			}

			RefractionSpreadSlider.FloatValue = mainViewModel.CausticsRenderer.Parameters.RefractionSpread;
			LightAngleSlider.IntValue = mainViewModel.CausticsRenderer.Parameters.LightAngle;

			UpdateTextInGUI ();
		}

		/// <summary>
		/// Each label becomes its captured caption, a colon and the value with at most two
		/// decimals, so a Depth of 1.256 appears as "caption: 1.26". LightAngle is an integer and
		/// shows no decimals.
		/// </summary>
		void UpdateTextInGUI ()
		{
			DepthLabel.StringValue = String.Format ("{0}: {1:0.##}", depthLabelText, mainViewModel.CausticsRenderer.Parameters.Depth);
			IntensityLabel.StringValue = String.Format ("{0}: {1:0.##}", intensityLabelText, mainViewModel.CausticsRenderer.Parameters.Intensity);
			AmplitudeFilterLabel.StringValue = String.Format ("{0}: {1:0.##}", amplitudeFilterLabelText, mainViewModel.CausticsRenderer.Parameters.AmplitudeFilter);
			FrequencyFilterLabel.StringValue = String.Format ("{0}: {1:0.##}", frequencyFilterLabelText, mainViewModel.CausticsRenderer.Parameters.FrequencyFilter);
			TimeFilterLabel.StringValue = String.Format ("{0}: {1:0.##}", timeFilterLabelText, mainViewModel.CausticsRenderer.Parameters.TimeFilter);
			RefractionSpreadLabel.StringValue = String.Format ("{0}: {1:0.##}", refractionSpreadLabelText, mainViewModel.CausticsRenderer.Parameters.RefractionSpread);
			LightAngleLabel.StringValue = String.Format ("{0}: {1:0.##}", lightAngleLabelText, mainViewModel.CausticsRenderer.Parameters.LightAngle);
		}
		/// <summary>
		/// Binds one document to this view. The order matters: view models first, then event
		/// subscriptions, table wiring, timer setup, caption capture, pushing values to the
		/// controls, and finally control handlers. Every call subscribes the handlers again, so a
		/// second document assignment adds a second set.
		/// </summary>
		void InitializeDocument (Document document)
		{
			mainViewModel = document.MainViewModel;
			previewViewModel = document.PreviewViewModel;

			framesTableDataSource = new FramesTableDataSource (mainViewModel);

			mainViewModel.RefreshFramesView += UpdateFramesViewList;
			mainViewModel.FrameStorage.FrameChanged += UpdateFramesView;
			// The renderer can pause for a serial number; this handler keeps its process and opens
			// the entry sheet.
			mainViewModel.CausticsRenderer.AskForSerial += Renderer_AskForSerial;
			mainViewModel.ShowNotInThisVersionMessage += ShowNotInThisVersionMessage;

			previewViewModel.FrameChanged += PreviewViewModel_FrameChanged;
			previewViewModel.FramesPerSecondChanged += (framesPerSecond) => {
				// Converts frames per second to a timer period in milliseconds, for example 25 fps
				// gives 40 ms.
				previewAnimationTimer.Interval = 1000 / framesPerSecond;
			};
			previewViewModel.IsPlayingChanged += PreviewViewModel_IsPlayingChanged;

			// The delegate is given the same data source instance so the cell views match the row
			// data.
			FramesTableView.DataSource = framesTableDataSource;
			FramesTableView.Delegate = new FramesTableDelegate (framesTableDataSource);

			previewAnimationTimer.Interval = 1000 / previewViewModel.FramesPerSecond;
			// AutoReset keeps firing every interval until Stop is called, instead of firing once.
			previewAnimationTimer.AutoReset = true;
			previewAnimationTimer.Elapsed += PreviewAnimationTimer_Elapsed;

			// Captured before UpdateParametersInGUI runs; once it has run, these labels already
			// carry a value suffix.
			depthLabelText = DepthLabel.StringValue;
			intensityLabelText = IntensityLabel.StringValue;
			amplitudeFilterLabelText = AmplitudeFilterLabel.StringValue;
			frequencyFilterLabelText = FrequencyFilterLabel.StringValue;
			timeFilterLabelText = TimeFilterLabel.StringValue;
			refractionSpreadLabelText = RefractionSpreadLabel.StringValue;
			lightAngleLabelText = LightAngleLabel.StringValue;

			//
			// Update values in GUI, GUI events and ViewModel events
			//
			UpdateParametersInGUI ();

			AutoRenderCheckBox.Activated += (object sender, EventArgs e) => {
				previewViewModel.AutoRender = AutoRenderCheckBox.State == NSCellStateValue.On;
			};

			FpsTextField.EditingEnded += (object sender, EventArgs e) => {
				previewViewModel.FramesPerSecond = FpsTextField.IntValue;
			};
			// The value is read back after the assignment, so the field shows whatever Width
			// Parameters actually kept.
			ImageSizeTextField.EditingEnded += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.Width = ImageSizeTextField.IntValue;
				ImageSizeTextField.IntValue = mainViewModel.CausticsRenderer.Parameters.Width;
			};
			FrameCountTextField.EditingEnded += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.FrameCount = FrameCountTextField.IntValue;
			};
			ResolutionTextField.EditingEnded += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.Resolution = ResolutionTextField.IntValue;
			};
			// The array order must match the combo box items and the switch in
			// UpdateParametersInGUI. A SelectedIndex outside the array, such as -1 when nothing is
			// selected, would throw IndexOutOfRangeException.
			OversamplingComboBox.SelectionChanged += (object sender, EventArgs e) => {
				int[] values = { 1, 2, 4, 8, 16 };
				mainViewModel.CausticsRenderer.Parameters.Antialiasing = values [OversamplingComboBox.SelectedIndex];
			};
			MotionBlurComboBox.SelectionChanged += (object sender, EventArgs e) => {
				int[] values = { 1, 2, 4, 8, 16, 32, 64 };
				mainViewModel.CausticsRenderer.Parameters.MotionBlur = values [MotionBlurComboBox.SelectedIndex];
			};
			// Converts the picked color back to 0–255 by truncation, so 0.999 becomes 254; alpha
			// is dropped.
			BackgroundColorWell.Activated += (object sender, EventArgs e) => {
				nfloat r, g, b, a;
				BackgroundColorWell.Color.GetRgba (out r, out g, out b, out a);

				cc.Color color = new cc.Color ();
				color.R = (int)(r * 255);
				color.G = (int)(g * 255);
				color.B = (int)(b * 255);

				mainViewModel.CausticsRenderer.Parameters.BackgroundColor = color;
			};
			// The stepper mirrors the typed value so the next step starts from it.
			ColorMultiplierTextField.EditingEnded += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.BackgroundIntensity = ColorMultiplierTextField.FloatValue;
				ColorMultiplierStepper.FloatValue = ColorMultiplierTextField.FloatValue;
			};
			// The text field mirrors the stepped value so both controls stay in agreement.
			ColorMultiplierStepper.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.BackgroundIntensity = ColorMultiplierStepper.FloatValue;
				ColorMultiplierTextField.FloatValue = ColorMultiplierStepper.FloatValue;
			};
			BitmapCausticsCheck.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.SaveAsBmpOutput = BitmapCausticsCheck.State == NSCellStateValue.On;
			};
			HighDynamicCausticsCheck.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.SaveAsHdrOutput = HighDynamicCausticsCheck.State == NSCellStateValue.On;
			};
			HeightMapCheck.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.SaveHeightMapOutput = HeightMapCheck.State == NSCellStateValue.On;
			};
			NormalMapCheck.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.SaveNormalMapOutput = NormalMapCheck.State == NSCellStateValue.On;
			};

			FilePathTextField.EditingEnded += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped = FilePathTextField.StringValue;
			};

			// Each slider writes its parameter and then refreshes all labels so the caption shows
			// the new value while dragging.
			DepthSlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.Depth = DepthSlider.FloatValue;
				UpdateTextInGUI ();
			};
			IntensitySlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.Intensity = IntensitySlider.FloatValue;
				UpdateTextInGUI ();
			};
			AmplitudeSlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.AmplitudeFilter = AmplitudeSlider.FloatValue;
				UpdateTextInGUI ();
			};
			FrequencySlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.FrequencyFilter = FrequencySlider.FloatValue;
				UpdateTextInGUI ();
			};
			TimeFilterSlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.TimeFilter = TimeFilterSlider.FloatValue;
				UpdateTextInGUI ();
			};
			SpectralSamplesComboBox.SelectionChanged += (object sender, EventArgs e) => {
				// Index 0 writes 1 here, while the GUI update maps a stored 0 to index 0.
				int[] values = { 1, 3, 5, 10, 20, 40, 80 };
				mainViewModel.CausticsRenderer.Parameters.SpectralSamples = values [SpectralSamplesComboBox.SelectedIndex];
			};
			RefractionSpreadSlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.RefractionSpread = RefractionSpreadSlider.FloatValue;
				UpdateTextInGUI ();
			};
			LightAngleSlider.Activated += (object sender, EventArgs e) => {
				mainViewModel.CausticsRenderer.Parameters.LightAngle = LightAngleSlider.IntValue;
				UpdateTextInGUI ();
			};

			// Fills the frames table with the frames the document already holds.
			UpdateFramesViewList ();
		}

		/// <summary>
		/// Stores the process before the segue, because PrepareForSegue's accept handler reads
		/// askForSerialProcess later.
		/// </summary>
		void Renderer_AskForSerial (object sender, System.Diagnostics.Process process)
		{
			askForSerialProcess = process;

			PerformSegue ("enterSerialSegue", this);
		}

		/// <summary>
		/// Starting playback opens the version-restriction sheet and never starts the timer.
		/// </summary>
		void StartPlaying ()
		{
			// That call also pushes the parameters into the controls again, so the FPS field is
			// reset and disabled in the free version.
			ShowNotInThisVersionMessage ();
		}

		void StopPlaying ()
		{
			previewAnimationTimer.Stop ();
		}

		//
		// Preview animation timer
		//
		void PreviewViewModel_IsPlayingChanged (bool isPlaying)
		{
			// The button state follows the view model, so toggling it from code also updates its
			// look.
			PlayButton.State = isPlaying ? NSCellStateValue.On : NSCellStateValue.Off;
			if (isPlaying)
				StartPlaying ();
			else
				StopPlaying ();
		}

		void PreviewAnimationTimer_Elapsed (object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed runs on a worker thread, and advancing the frame raises FrameChanged, which
			// sets an NSImage; that work has to happen on the UI thread.
			SystemAbstraction.RunOnUiThread (delegate {
				previewViewModel.OnFrameIncrement ();
			});
		}

		/// <summary>
		/// The sheet is shown on every appearance; the accepted flag saved in PrepareForSegue is
		/// not read here.
		/// </summary>
		void CheckAndShowLicenseAgreement ()
		{
			PerformSegue ("licenseAgreementSegue", this);
		}

		void ShowNotInThisVersionMessage ()
		{
			// Refreshing the GUI after the segue puts controls back to the values the view model
			// holds.
			PerformSegue ("versionRestrictionSegue", this);
			UpdateParametersInGUI ();
		}

		#region Constructors

		// Called when created from unmanaged code
		public ViewController (IntPtr handle) : base (handle)
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Binding waits for RepresentedObject rather than happening here, because outlets are
		/// loaded at this point but the document may not yet be assigned.
		/// </summary>
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();

			// Runs on each appearance of the view, so the license sheet can be shown more than
			// once.
			CheckAndShowLicenseAgreement ();
		}

		public override NSObject RepresentedObject {
			get {
				return base.RepresentedObject;
			}
			set {
				base.RepresentedObject = value;
				// Assigning the document is what triggers all binding; a value that is not a
				// Document reaches InitializeDocument as null.
				InitializeDocument (value as Document);
			}
		}

		/// <summary>
		/// Connects each sheet before it is shown: the serial sheet forwards the entered number to
		/// the view model and the waiting renderer process, the license sheet records acceptance in
		/// user defaults, and every sheet gets this controller as its presenter.
		/// </summary>
		public override void PrepareForSegue (NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue (segue, sender);

			switch (segue.Identifier) {
			case "enterSerialSegue":
				EnterSerialViewController sesion = segue.DestinationController as EnterSerialViewController;
				sesion.SheetAccepted += (object s, EventArgs e) => {
					mainViewModel.SerialNumber = sesion.SerialNumber;
					// Uses the process stored by Renderer_AskForSerial, so the number goes to the
					// render that asked for it.
					mainViewModel.CausticsRenderer.SendSerialNumber (askForSerialProcess, sesion.SerialNumber);
				};
				sesion.Presentor = this;
				break;
			case "licenseAgreementSegue":
				LicenseAgreementViewController lav = segue.DestinationController as LicenseAgreementViewController;
				lav.SheetAccepted += (object s, EventArgs e) => {
					// Saves licenseAcceptId (1) under licenseAcceptedKey in the standard user
					// defaults.
					NSUserDefaults.StandardUserDefaults.SetInt (licenseAcceptId, licenseAcceptedKey);
				};
				lav.Presentor = this;
				break;
			case "versionRestrictionSegue":
				VersionRestrictionsViewController vrv = segue.DestinationController as VersionRestrictionsViewController;
				vrv.Presentor = this;
				break;
			}
		}

		#endregion

		#region Actions

		/// <summary>
		/// Accepts either a file or a folder. A folder keeps the current file name and swaps only
		/// its directory, so "/a/out.bmp" with folder "/b" becomes "/b/out.bmp"; a file replaces
		/// the whole path.
		/// </summary>
		[Action ("PickOutputFileClicked:")]
		void PickOutputFileClicked (NSButton sender)
		{
			NSOpenPanel panel = new NSOpenPanel ();
			panel.AllowedFileTypes = new string[] { "bmp", "exr" };
			panel.CanChooseDirectories = true;
			panel.CanChooseFiles = true;

			// RunModal returns 1 when the user confirms; cancel leaves everything unchanged.
			if (panel.RunModal () == 1) {
				if (Directory.Exists (panel.Filename)) {
					string fileName = Path.GetFileName (mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped);
					mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped = Path.Combine (panel.Filename, fileName);
				} else {
					mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped = panel.Filename;
				}

				// The field is refreshed from Parameters rather than from the panel, so it shows
				// the stored form of the path.
				FilePathTextField.StringValue = mainViewModel.CausticsRenderer.Parameters.OutputFileNameStripped;
			}
		}

		[Action ("PlayPreviewClicked:")]
		void PlayPreviewClicked (NSButton sender)
		{
			// Asks for the opposite of what the timer shows; the view model's IsPlayingChanged
			// event then updates the button and the timer.
			previewViewModel.IsPlaying = !IsPlaying;
		}

		[Action ("RenderAnimationClicked:")]
		void RenderAnimationClicked (NSButton sender)
		{
			// Any render in progress is stopped first so only one render runs at a time.
			mainViewModel.StopRendering ();
			mainViewModel.RenderAnimation ();
		}

		[Action ("RenderFrameClicked:")]
		void RenderFrameClicked (NSButton sender)
		{
			// Same stop-then-start order as animation rendering, for a single frame.
			mainViewModel.StopRendering ();
			mainViewModel.RenderFrame ();
		}

		[Action ("ResetClicked:")]
		void ResetClicked (NSButton sender)
		{
			// Parameters are reset in place, and the controls have no binding of their own, so
			// they must be refreshed by hand.
			mainViewModel.CausticsRenderer.Parameters.Reset ();
			UpdateParametersInGUI ();
		}

		[Action ("StopRenderClicked:")]
		void StopRenderClicked (NSButton sender)
		{
			mainViewModel.StopRendering ();
		}

		#endregion

		#region Outlets

		/// <summary>
		/// Outlets are filled by the storyboard when the view loads, and every handler above
		/// expects them to be non-null.
		/// </summary>
		[Outlet]
		NSTextField AmplitudeFilterLabel { get; set; }

		[Outlet]
		NSSlider AmplitudeSlider { get; set; }

		[Outlet]
		NSButton AutoRenderCheckBox { get; set; }

		[Outlet]
		NSColorWell BackgroundColorWell { get; set; }

		[Outlet]
		NSButton BitmapCausticsCheck { get; set; }

		[Outlet]
		NSStepper ColorMultiplierStepper { get; set; }

		[Outlet]
		NSTextField ColorMultiplierTextField { get; set; }

		[Outlet]
		NSTextField DepthLabel { get; set; }

		[Outlet]
		NSSlider DepthSlider { get; set; }

		[Outlet]
		NSTextField FilePathTextField { get; set; }

		[Outlet]
		NSTextField FpsTextField { get; set; }

		[Outlet]
		NSTextField FrameCountTextField { get; set; }

		[Outlet]
		NSTableView FramesTableView { get; set; }

		[Outlet]
		NSTextField FrequencyFilterLabel { get; set; }

		[Outlet]
		NSSlider FrequencySlider { get; set; }

		[Outlet]
		NSButton HeightMapCheck { get; set; }

		[Outlet]
		NSButton HighDynamicCausticsCheck { get; set; }

		[Outlet]
		NSTextField ImageSizeTextField { get; set; }

		[Outlet]
		NSTextField IntensityLabel { get; set; }

		[Outlet]
		NSSlider IntensitySlider { get; set; }

		[Outlet]
		NSTextField LightAngleLabel { get; set; }

		[Outlet]
		NSSlider LightAngleSlider { get; set; }

		[Outlet]
		NSComboBox MotionBlurComboBox { get; set; }

		[Outlet]
		NSButton NormalMapCheck { get; set; }

		[Outlet]
		NSComboBox OversamplingComboBox { get; set; }

		[Outlet]
		NSButton PlayButton { get; set; }

		[Outlet]
		NSImageView PreviewImageView { get; set; }

		[Outlet]
		NSTextField RefractionSpreadLabel { get; set; }

		[Outlet]
		NSSlider RefractionSpreadSlider { get; set; }

		[Outlet]
		NSTextField ResolutionTextField { get; set; }

		[Outlet]
		NSComboBox SpectralSamplesComboBox { get; set; }

		[Outlet]
		NSTextField SpectralSamplesLabel { get; set; }

		[Outlet]
		NSTextField TimeFilterLabel { get; set; }

		[Outlet]
		NSSlider TimeFilterSlider { get; set; }

		/// <summary>
		/// Disposes each outlet's native wrapper and clears the reference. The null checks mean a
		/// repeated call skips outlets that are already released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (AmplitudeFilterLabel != null) {
				AmplitudeFilterLabel.Dispose ();
				AmplitudeFilterLabel = null;
			}

			if (AmplitudeSlider != null) {
				AmplitudeSlider.Dispose ();
				AmplitudeSlider = null;
			}

			if (AutoRenderCheckBox != null) {
				AutoRenderCheckBox.Dispose ();
				AutoRenderCheckBox = null;
			}

			if (BackgroundColorWell != null) {
				BackgroundColorWell.Dispose ();
				BackgroundColorWell = null;
			}

			if (BitmapCausticsCheck != null) {
				BitmapCausticsCheck.Dispose ();
				BitmapCausticsCheck = null;
			}

			if (ColorMultiplierStepper != null) {
				ColorMultiplierStepper.Dispose ();
				ColorMultiplierStepper = null;
			}

			if (ColorMultiplierTextField != null) {
				ColorMultiplierTextField.Dispose ();
				ColorMultiplierTextField = null;
			}

			if (DepthLabel != null) {
				DepthLabel.Dispose ();
				DepthLabel = null;
			}

			if (DepthSlider != null) {
				DepthSlider.Dispose ();
				DepthSlider = null;
			}

			if (FilePathTextField != null) {
				FilePathTextField.Dispose ();
				FilePathTextField = null;
			}

			if (FpsTextField != null) {
				FpsTextField.Dispose ();
				FpsTextField = null;
			}

			if (FrameCountTextField != null) {
				FrameCountTextField.Dispose ();
				FrameCountTextField = null;
			}

			if (FramesTableView != null) {
				FramesTableView.Dispose ();
				FramesTableView = null;
			}

			if (FrequencyFilterLabel != null) {
				FrequencyFilterLabel.Dispose ();
				FrequencyFilterLabel = null;
			}

			if (FrequencySlider != null) {
				FrequencySlider.Dispose ();
				FrequencySlider = null;
			}

			if (HeightMapCheck != null) {
				HeightMapCheck.Dispose ();
				HeightMapCheck = null;
			}

			if (HighDynamicCausticsCheck != null) {
				HighDynamicCausticsCheck.Dispose ();
				HighDynamicCausticsCheck = null;
			}

			if (ImageSizeTextField != null) {
				ImageSizeTextField.Dispose ();
				ImageSizeTextField = null;
			}

			if (IntensityLabel != null) {
				IntensityLabel.Dispose ();
				IntensityLabel = null;
			}

			if (IntensitySlider != null) {
				IntensitySlider.Dispose ();
				IntensitySlider = null;
			}

			if (LightAngleLabel != null) {
				LightAngleLabel.Dispose ();
				LightAngleLabel = null;
			}

			if (LightAngleSlider != null) {
				LightAngleSlider.Dispose ();
				LightAngleSlider = null;
			}

			if (MotionBlurComboBox != null) {
				MotionBlurComboBox.Dispose ();
				MotionBlurComboBox = null;
			}

			if (NormalMapCheck != null) {
				NormalMapCheck.Dispose ();
				NormalMapCheck = null;
			}

			if (OversamplingComboBox != null) {
				OversamplingComboBox.Dispose ();
				OversamplingComboBox = null;
			}

			if (PlayButton != null) {
				PlayButton.Dispose ();
				PlayButton = null;
			}

			if (PreviewImageView != null) {
				PreviewImageView.Dispose ();
				PreviewImageView = null;
			}

			if (RefractionSpreadLabel != null) {
				RefractionSpreadLabel.Dispose ();
				RefractionSpreadLabel = null;
			}

			if (RefractionSpreadSlider != null) {
				RefractionSpreadSlider.Dispose ();
				RefractionSpreadSlider = null;
			}

			if (ResolutionTextField != null) {
				ResolutionTextField.Dispose ();
				ResolutionTextField = null;
			}

			if (SpectralSamplesComboBox != null) {
				SpectralSamplesComboBox.Dispose ();
				SpectralSamplesComboBox = null;
			}

			if (SpectralSamplesLabel != null) {
				SpectralSamplesLabel.Dispose ();
				SpectralSamplesLabel = null;
			}

			if (TimeFilterLabel != null) {
				TimeFilterLabel.Dispose ();
				TimeFilterLabel = null;
			}

			if (TimeFilterSlider != null) {
				TimeFilterSlider.Dispose ();
				TimeFilterSlider = null;
			}
		}

		#endregion
	}
}
