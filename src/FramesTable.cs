/*
 * Shows the frames of the main view model's FrameStorage in a table: the data source reports one
 * row per frame, and the delegate builds a plain text field for each row.
 */
using System;

using AppKit;

using cc = CausticsGeneratorGUI.CausticsGenerator;
using vm = CausticsGeneratorGUI.ViewModel;

namespace CausticsGeneratorGUI
{
	public class FramesTableDataSource : NSTableViewDataSource
	{
		public FramesTableDataSource (vm.MainWindowViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
		}

		public vm.MainWindowViewModel MainViewModel { get; }

		public override nint GetRowCount (NSTableView tableView)
		{
			return MainViewModel.FrameStorage.Frames.Count;
		}
	}

	public class FramesTableDelegate : NSTableViewDelegate
	{
		FramesTableDataSource dataSource;

		public FramesTableDelegate (FramesTableDataSource dataSource)
		{
			this.dataSource = dataSource;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Row numbers are used as frame indices, so the table must be reloaded after each
			// Rebuild to keep its row count in step.
			cc.AnimationFrame frame = dataSource.MainViewModel.FrameStorage.Frames [(int)row];
			NSTextField view = new NSTextField ();
			// Frame 3 with files a.bmp and b.bmp reads 3: a.bmp, b.bmp; a frame with no files
			// shows only 3.
			view.StringValue = frame.FileNames.Count > 0 ? String.Format ("{0}: {1}", frame.FrameNumber, String.Join (", ", frame.FileNames)) : frame.FrameNumber.ToString ();
			return view;
		}
	}
}
