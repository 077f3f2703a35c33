/*
 * The app's document: it creates the main and preview view models when constructed. When AppKit
 * asks for window controllers, it loads the window from the Main storyboard and makes itself the
 * represented object of the content view controller.
 */
using System;

using AppKit;
using Foundation;

using vm = CausticsGeneratorGUI.ViewModel;

namespace CausticsGeneratorGUI
{
	[Register ("Document")]
	public class Document : NSDocument
	{
		public Document (IntPtr handle) : base (handle)
		{
			MainViewModel = new vm.MainWindowViewModel ();
			// PreviewViewModel subscribes to the main model's frame storage and parameters in its
			// constructor, so MainViewModel must be built first.
			PreviewViewModel = new vm.PreviewViewModel (MainViewModel);
		}

		public vm.MainWindowViewModel MainViewModel { get; }

		public vm.PreviewViewModel PreviewViewModel { get; }

		public override void MakeWindowControllers ()
		{
			NSStoryboard storyboard = NSStoryboard.FromName ("Main", null);
			NSWindowController windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier ("Document Window Controller");
			AddWindowController (windowController);
			// This is how ViewController gets its document.
			windowController.ContentViewController.RepresentedObject = this;
		}
	}
}
