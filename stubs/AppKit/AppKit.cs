// A plain, headless stand-in of Xamarin.Mac's AppKit and Foundation for machines without macOS.
// The user's gestures arrive one a line on standard input; README.md lists them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

using AppKit;
using Foundation;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		public void BeginInvokeOnMainThread (Action action)
		{
			NSApplication.MainQueue.Add (action);
		}

		/// <summary>
		/// Dispose does nothing here, whereas in Xamarin.Mac it releases the managed hold on the
		/// native object.
		/// </summary>
		public void Dispose ()
		{
		}
	}

	public class NSBundle : NSObject
	{
	}

	public class NSUserDefaults : NSObject
	{
		internal Dictionary<string, object> Values = new Dictionary<string, object> ();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		/// <summary>
		/// Values are kept in memory for this run only, whereas AppKit's user defaults are saved to
		/// the user's preferences and survive a restart.
		/// </summary>
		public void SetInt (nint value, string defaultName)
		{
			Values [defaultName] = value;
		}
	}

	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; }
	}

	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute (string selector) : base (selector)
		{
		}
	}

	public class OutletAttribute : Attribute
	{
	}
}

namespace AppKit
{
	public class NSApplication : NSObject
	{
		internal static BlockingCollection<Action> MainQueue = new BlockingCollection<Action> ();
		internal List<NSViewController> Sheets = new List<NSViewController> ();
		internal NSWindowController KeyWindowController;
		NSStoryboard mainStoryboard;
		bool terminated;

		public static NSApplication SharedApplication { get; private set; }

		public static void Init ()
		{
			SharedApplication = new NSApplication ();
		}

		/// <summary>
		/// Main here loads Info.plist, makes one document of the class it names and runs queued
		/// actions on the calling thread, whereas AppKit's Main runs the Cocoa event loop and opens
		/// documents through its document controller.
		/// </summary>
		public static void Main (string[] args)
		{
			XDocument plist = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Info.plist"));
			SharedApplication.mainStoryboard = NSStoryboard.FromName (PlistValue (plist, "NSMainStoryboardFile"), null);
			NSDocument document = (NSDocument)Activator.CreateInstance (NSStoryboard.RegisteredType (PlistValue (plist, "NSDocumentClass")), IntPtr.Zero);
			document.MakeWindowControllers ();
			document.ShowWindows ();

			Thread reader = new Thread (ReadGestures);
			reader.IsBackground = true;
			reader.Start ();
			foreach (Action action in MainQueue.GetConsumingEnumerable ()) {
				try {
					action ();
				} catch (Exception exception) {
					Console.WriteLine ("error: {0}", exception.GetBaseException ().Message);
				}
				if (SharedApplication.terminated)
					return;
			}
		}

		[Export ("terminate:")]
		public void Terminate (NSObject sender)
		{
			// Only a flag is set, and Main returns after the current action ends, whereas AppKit's
			// Terminate ends the process.
			terminated = true;
		}

		static string PlistValue (XDocument plist, string key)
		{
			return plist.Descendants ("key").First (element => element.Value == key).ElementsAfterSelf ().First ().Value;
		}

		// Each gesture runs on the main thread; the next line is read once it is handled.
		static void ReadGestures ()
		{
			string line;
			while ((line = Console.ReadLine ()) != null) {
				string[] words = line.Trim ().Split (' ', 2);
				if (words [0] == "sleep") {
					Thread.Sleep ((int)(double.Parse (words [1], CultureInfo.InvariantCulture) * 1000));
					continue;
				}
				ManualResetEventSlim handled = new ManualResetEventSlim ();
				MainQueue.Add (delegate {
					try {
						SharedApplication.Perform (words [0], words.Length > 1 ? words [1] : null);
					} finally {
						handled.Set ();
					}
				});
				handled.Wait ();
			}
			MainQueue.Add (delegate {
				SharedApplication.Terminate (null);
			});
		}

		void Perform (string name, string value)
		{
			// While a sheet is open, gestures reach only the topmost one.
			NSViewController target = Sheets.Count > 0 ? Sheets [Sheets.Count - 1] : KeyWindowController.ContentViewController;
			NSControl control;
			if (name == "show")
				Show ();
			else if (name == "quit")
				Terminate (this);
			else if (name.EndsWith (":"))
				SendAction (name, target);
			else if (!target.Outlets.TryGetValue (name, out control))
				Console.WriteLine ("refused: no control {0} here", name);
			else
				control.PerformGesture (value);
		}

		void SendAction (string selector, NSViewController target)
		{
			IEnumerable<XElement> actions = target.SceneElement.Descendants ("action").Concat (mainStoryboard.Document.Descendants ("menu").Descendants ("action"));
			bool connected = actions.Any (action => (string)action.Attribute ("selector") == selector);
			// The first responder is the target; the application itself comes last.
			foreach (NSObject receiver in new NSObject[] { target, this }) {
				for (Type type = receiver.GetType (); type != null; type = type.BaseType) {
					MethodInfo method = type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault (candidate => candidate.GetCustomAttributes<ExportAttribute> ().Any (export => export.Selector == selector));
					if (connected && method != null) {
						method.Invoke (receiver, new object[] { null });
						return;
					}
				}
			}
			Console.WriteLine ("refused: nothing here is connected to {0}", selector);
		}

		void Show ()
		{
			foreach (NSViewController controller in new NSViewController[] { KeyWindowController.ContentViewController }.Concat (Sheets)) {
				if (Sheets.Contains (controller))
					Console.WriteLine ("sheet open: {0}", controller.GetType ().Name);
				foreach (KeyValuePair<string, NSControl> outlet in controller.Outlets)
					Console.WriteLine ("{0}: {1}{2}", outlet.Key, outlet.Value.Display, outlet.Value.Enabled ? "" : " (disabled)");
			}
			foreach (KeyValuePair<string, object> entry in NSUserDefaults.StandardUserDefaults.Values)
				Console.WriteLine ("user default {0} = {1}", entry.Key, entry.Value);
		}
	}

	public class NSStoryboard : NSObject
	{
		internal XDocument Document;

		/// <summary>
		/// The bundle argument is ignored and the storyboard's XML source is read from the
		/// program's folder, whereas AppKit loads the compiled storyboard from a bundle.
		/// </summary>
		public static NSStoryboard FromName (string name, NSBundle storyboardBundleOrNil)
		{
			NSStoryboard storyboard = new NSStoryboard ();
			storyboard.Document = XDocument.Load (Path.Combine (AppContext.BaseDirectory, name + ".storyboard"));
			return storyboard;
		}

		public NSObject InstantiateControllerWithIdentifier (string identifier)
		{
			return Instantiate (Document.Descendants ().First (element => (string)element.Attribute ("storyboardIdentifier") == identifier));
		}

		internal static Type RegisteredType (string name)
		{
			return Assembly.GetEntryAssembly ().GetTypes ().First (type => type.GetCustomAttributes<RegisterAttribute> (false).Any (register => register.Name == name));
		}

		internal XElement Find (string id)
		{
			return Document.Descendants ().First (element => (string)element.Attribute ("id") == id);
		}

		internal NSObject Instantiate (XElement scene)
		{
			string customClass = (string)scene.Attribute ("customClass");
			NSObject controller;
			if (customClass != null)
				controller = (NSObject)Activator.CreateInstance (RegisteredType (customClass), IntPtr.Zero);
			else if (scene.Name == "windowController")
				controller = new NSWindowController ();
			else
				controller = new NSViewController (IntPtr.Zero);

			NSViewController viewController = controller as NSViewController;
			foreach (XElement connection in scene.Elements ("connections").Elements ()) {
				XElement destination = Find ((string)connection.Attribute ("destination"));
				if (connection.Name == "outlet") {
					// The element's name gives the control's class: textField makes an NSTextField.
					string kind = destination.Name.LocalName;
					NSControl control = (NSControl)Activator.CreateInstance (typeof (NSControl).Assembly.GetType ("AppKit.NS" + Char.ToUpper (kind [0]) + kind.Substring (1)));
					control.Load (destination);
					string property = (string)connection.Attribute ("property");
					controller.GetType ().GetProperty (property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (controller, control);
					viewController.Outlets.Add (property, control);
				} else if ((string)connection.Attribute ("kind") == "relationship") {
					((NSWindowController)controller).ContentViewController = (NSViewController)Instantiate (destination);
				}
			}
			if (viewController != null) {
				viewController.Storyboard = this;
				viewController.SceneElement = scene;
				viewController.ViewDidLoad ();
			}
			return controller;
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		/// <summary>
		/// sourceController is dropped: unlike AppKit's segue, this one has no SourceController.
		/// </summary>
		public NSStoryboardSegue (string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			DestinationController = destinationController;
		}

		public string Identifier { get; }

		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSObject
	{
		internal Dictionary<string, NSControl> Outlets = new Dictionary<string, NSControl> ();
		internal XElement SceneElement;
		internal NSStoryboard Storyboard;

		public NSViewController (IntPtr handle)
		{
		}

		public virtual NSObject RepresentedObject { get; set; }

		public virtual void ViewDidLoad ()
		{
		}

		public virtual void ViewDidAppear ()
		{
		}

		public virtual void PrepareForSegue (NSStoryboardSegue segue, NSObject sender)
		{
		}

		// Every segue is shown as a sheet.
		public void PerformSegue (string identifier, NSObject sender)
		{
			// The segue's kind is never read, whereas AppKit presents the destination according to
			// it.
			XElement segue = SceneElement.Elements ("connections").Elements ("segue").First (element => (string)element.Attribute ("identifier") == identifier);
			NSViewController destination = (NSViewController)Storyboard.Instantiate (Storyboard.Find ((string)segue.Attribute ("destination")));
			PrepareForSegue (new NSStoryboardSegue (identifier, this, destination), sender);
			NSApplication.SharedApplication.Sheets.Add (destination);
			Console.WriteLine ("sheet: {0}", destination.GetType ().Name);
		}

		public void DismissViewController (NSViewController viewController)
		{
			NSApplication.SharedApplication.Sheets.Remove (viewController);
			Console.WriteLine ("sheet closed: {0}", viewController.GetType ().Name);
		}
	}

	public class NSWindowController : NSObject
	{
		public NSViewController ContentViewController { get; set; }
	}

	public class NSDocument : NSObject
	{
		List<NSWindowController> windowControllers = new List<NSWindowController> ();

		public NSDocument (IntPtr handle)
		{
		}

		public virtual void MakeWindowControllers ()
		{
		}

		public void AddWindowController (NSWindowController windowController)
		{
			windowControllers.Add (windowController);
		}

		public void ShowWindows ()
		{
			foreach (NSWindowController windowController in windowControllers) {
				// No window is shown: the controller becomes the target of gestures and gets
				// ViewDidAppear at once, whereas AppKit calls it once the window is on screen.
				NSApplication.SharedApplication.KeyWindowController = windowController;
				windowController.ContentViewController.ViewDidAppear ();
			}
		}
	}

	public enum NSCellStateValue
	{
		Off = 0,
		On = 1
	}

	public class NSView : NSObject
	{
	}

	public class NSControl : NSView
	{
		public event EventHandler Activated;

		public string StringValue { get; set; } = "";

		public bool Enabled { get; set; } = true;

		public int IntValue { get { return (int)Number (); } set { SetNumber (value); } }

		public nint NIntValue { get { return (nint)Number (); } set { SetNumber (value); } }

		public float FloatValue { get { return (float)Number (); } set { SetNumber (value); } }

		internal virtual string Display {
			get { return StringValue; }
		}

		internal virtual EventHandler GestureEvent {
			get { return Activated; }
		}

		double Number ()
		{
			double number;
			double.TryParse (StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			return number;
		}

		void SetNumber (IFormattable number)
		{
			StringValue = number.ToString (null, CultureInfo.InvariantCulture);
		}

		internal XElement Cell (XElement element)
		{
			return element.Elements ().FirstOrDefault (child => (string)child.Attribute ("key") == "cell") ?? new XElement ("cell");
		}

		internal virtual void Load (XElement element)
		{
			StringValue = (string)Cell (element).Attribute ("title") ?? "";
		}

		internal virtual void Take (string value)
		{
			if (value != null)
				StringValue = value;
		}

		internal void PerformGesture (string value)
		{
			Take (value);
			GestureEvent?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSTextField : NSControl
	{
		public event EventHandler EditingEnded;

		internal override EventHandler GestureEvent {
			get { return EditingEnded; }
		}
	}

	public class NSComboBox : NSTextField
	{
		List<string> items = new List<string> ();

		public event EventHandler SelectionChanged;

		public nint SelectedIndex { get; private set; } = -1;

		public void SelectItem (nint itemIndex)
		{
			SelectedIndex = itemIndex;
			StringValue = items [(int)itemIndex];
		}

		internal override string Display {
			get { return String.Format ("{0} ({1})", StringValue, String.Join (", ", items)); }
		}

		internal override EventHandler GestureEvent {
			get { return SelectionChanged; }
		}

		internal override void Load (XElement element)
		{
			items = Cell (element).Descendants ("string").Select (item => item.Value).ToList ();
		}

		internal override void Take (string value)
		{
			SelectItem (int.Parse (value));
		}
	}

	public class NSButton : NSControl
	{
		public string Title { get; set; }

		public NSCellStateValue State { get; set; }

		internal override string Display {
			get { return String.Format ("{0} {1}", Title, State == NSCellStateValue.On ? "on" : "off"); }
		}

		internal override void Load (XElement element)
		{
			Title = (string)Cell (element).Attribute ("title");
			State = (string)Cell (element).Attribute ("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		internal override void Take (string value)
		{
			bool on = value == null ? State != NSCellStateValue.On : value == "on";
			State = on ? NSCellStateValue.On : NSCellStateValue.Off;
		}
	}

	public class NSSlider : NSControl
	{
	}

	public class NSStepper : NSControl
	{
	}

	public class NSColorWell : NSControl
	{
		public NSColor Color { get; set; }

		internal override string Display {
			get { return Color.ToString (); }
		}

		internal override void Load (XElement element)
		{
			XElement color = element.Element ("color");
			Color = NSColor.FromRgba ((float)color.Attribute ("red"), (float)color.Attribute ("green"), (float)color.Attribute ("blue"), (float)color.Attribute ("alpha"));
		}

		// The colour is given as r,g,b with components from 0 to 1.
		internal override void Take (string value)
		{
			float[] components = value.Split (',').Select (component => float.Parse (component, CultureInfo.InvariantCulture)).ToArray ();
			Color = NSColor.FromRgba (components [0], components [1], components [2], 1);
		}
	}

	public class NSImageView : NSControl
	{
		public NSImage Image { get; set; }

		internal override string Display {
			get { return Image == null ? "" : Image.FileName; }
		}
	}

	public class NSTableView : NSControl
	{
		List<string> rows = new List<string> ();

		public NSTableViewDataSource DataSource { get; set; }

		public NSTableViewDelegate Delegate { get; set; }

		/// <summary>
		/// Every row's view is built at once and only its text is kept, so the delegate must return
		/// an NSControl; AppKit asks for views lazily as rows become visible.
		/// </summary>
		public void ReloadData ()
		{
			rows.Clear ();
			nint rowCount = DataSource.GetRowCount (this);
			for (nint row = 0; row < rowCount; row++)
				rows.Add (((NSControl)Delegate.GetViewForItem (this, null, row)).StringValue);
		}

		internal override string Display {
			get { return String.Format ("{0} rows{1}", rows.Count, String.Concat (rows.Select (row => "\n  " + row))); }
		}
	}

	public class NSTableColumn : NSObject
	{
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView)
		{
			return 0;
		}
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return null;
		}
	}

	public class NSColor : NSObject
	{
		nfloat red, green, blue, alpha;

		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			NSColor color = new NSColor ();
			color.red = red;
			color.green = green;
			color.blue = blue;
			color.alpha = alpha;
			return color;
		}

		public void GetRgba (out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
		{
			red = this.red;
			green = this.green;
			blue = this.blue;
			alpha = this.alpha;
		}

		public override string ToString ()
		{
			// Gives r,g,b to at most three decimals and leaves out alpha, unlike AppKit's colour
			// description.
			return String.Format (CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", red, green, blue);
		}
	}

	public class NSImage : NSObject
	{
		internal string FileName;

		public NSImage (string fileName)
		{
			FileName = fileName;
		}
	}

	// The chosen path is the next input line; an empty line cancels.
	public class NSOpenPanel : NSObject
	{
		/// <summary>
		/// These three settings are stored but never checked, so any typed path is returned,
		/// whereas AppKit's panel lets the user pick only matching items.
		/// </summary>
		public string[] AllowedFileTypes { get; set; }

		public bool CanChooseDirectories { get; set; }

		public bool CanChooseFiles { get; set; }

		public string Filename { get; private set; }

		public nint RunModal ()
		{
			Filename = Console.ReadLine ();
			return String.IsNullOrEmpty (Filename) ? 0 : 1;
		}
	}
}
