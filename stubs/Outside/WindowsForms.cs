// Stand-in for the few System.Windows.Forms members the game calls; WinForms is not available
// to a .NET 10 program on Linux. Message boxes go to standard error, the input dialog reads one
// line from standard input, and the primary screen is the current display mode.
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;

namespace System.Windows.Forms
{
	public enum DialogResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
	}

	public enum FormBorderStyle
	{
		None = 0,
		FixedSingle = 1,
		Fixed3D = 2,
		FixedDialog = 3,
	}

	public class Control
	{
		public string Name;
		public string Text;
		public Point Location;
		public Size Size;
	}

	public class ControlCollection : List<Control>
	{
	}

	public class TextBox : Control
	{
	}

	public class Button : Control
	{
		public DialogResult DialogResult;
	}

	public class Form : Control
	{
		public Size ClientSize;
		public FormBorderStyle FormBorderStyle;
		public Button AcceptButton;
		public Button CancelButton;
		public ControlCollection Controls = new ControlCollection();

		/// <summary>Asks on standard error and reads the first text box's text from standard input.</summary>
		public DialogResult ShowDialog()
		{
			Console.Error.Write(this.Text + ": ");
			string line = Console.In.ReadLine();
			if (line == null) {
				return DialogResult.Cancel;
			}
			foreach (Control control in this.Controls) {
				if (control is TextBox) {
					control.Text = line;
					break;
				}
			}
			return DialogResult.OK;
		}
	}

	public class Screen
	{
		public static Screen PrimaryScreen
		{
			get { return new Screen(); }
		}

		public Rectangle Bounds
		{
			get {
				DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
				return new Rectangle(0, 0, mode.Width, mode.Height);
			}
		}
	}

	public static class Cursor
	{
		public static Rectangle Clip;
	}

	public static class MessageBox
	{
		public static DialogResult Show(string text, string caption)
		{
			Console.Error.WriteLine(caption + ": " + text);
			return DialogResult.OK;
		}
	}
}
