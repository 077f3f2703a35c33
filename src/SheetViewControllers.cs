/*
 * View controllers for the sheets shown over the main window. The base class closes a sheet
 * through the controller that presented it and raises SheetAccepted on accept. The subclasses add
 * a serial number field with a cancel button, a decline button that quits the app, and an OK
 * button that only closes the sheet.
 */
using System;

using AppKit;
using Foundation;

namespace CausticsGeneratorGUI
{
	public class SheetViewController : NSViewController
	{
		public SheetViewController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Must be set before the sheet's buttons are used, since CloseSheet calls
		/// DismissViewController on it.
		/// </summary>
		public NSViewController Presentor { get; set; }

		public event EventHandler SheetAccepted;

		protected void CloseSheet ()
		{
			Presentor.DismissViewController (this);
		}

		[Action ("AcceptClicked:")]
		void AcceptClicked (NSObject sender)
		{
			// Handlers run while the sheet is still open, so they can read its fields, such as
			// SerialNumber.
			SheetAccepted?.Invoke (this, EventArgs.Empty);
			CloseSheet ();
		}
	}

	[Register ("EnterSerialViewController")]
	public class EnterSerialViewController : SheetViewController
	{
		public EnterSerialViewController (IntPtr handle) : base (handle)
		{
		}

		public string SerialNumber { get { return SerialNumberTextField.StringValue; } }

		[Outlet]
		NSTextField SerialNumberTextField { get; set; }

		[Action ("CancelClicked:")]
		void CancelClicked (NSObject sender)
		{
			// Closes without raising SheetAccepted.
			CloseSheet ();
		}
	}

	[Register ("LicenseAgreementViewController")]
	public class LicenseAgreementViewController : SheetViewController
	{
		public LicenseAgreementViewController (IntPtr handle) : base (handle)
		{
		}

		[Action ("DeclineClicked:")]
		void DeclineClicked (NSObject sender)
		{
			// Declining ends the whole app instead of closing the sheet.
			NSApplication.SharedApplication.Terminate (this);
		}
	}

	[Register ("VersionRestrictionsViewController")]
	public class VersionRestrictionsViewController : SheetViewController
	{
		public VersionRestrictionsViewController (IntPtr handle) : base (handle)
		{
		}

		[Action ("OkClicked:")]
		void OkClicked (NSObject sender)
		{
			CloseSheet ();
		}
	}
}
