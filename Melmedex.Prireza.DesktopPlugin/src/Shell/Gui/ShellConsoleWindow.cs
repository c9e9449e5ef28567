/*
 * A window that hosts a command shell filling its client area and starts at half the primary
 * screen's size. The window closes when the shell reports exit, and closing it detaches the shell
 * from the scripting engine and disposes the form. Item deletions and COM release requests are
 * passed straight to the shell.
 */
using System;
using System.Windows.Forms;

using Melmedex.Prireza.CoreCOMScripting;
using System.Drawing;

namespace Melmedex.Prireza.DesktopPlugin.Shell.Gui
{
	public class ShellConsoleWindow : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private CommandShell _shell;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.Name = "ShellConsoleWindow";
			this.Text = "IronPython Command Window";
			this.ResumeLayout(false);

		}

		public ShellConsoleWindow()
		{
			this.Text="IronPython Command Window";
			this.Size = GetInitialSize();
			_shell = new CommandShell();
			_shell.Dock = DockStyle.Fill;
			_shell.ShellExit += new ShellExitDelegate(this.OnShellExit);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Controls.Add(_shell);
			this.AutoSize = true;
		}

		private System.Drawing.Size GetInitialSize()
		{
			Screen primaryScreen = Screen.PrimaryScreen;
			int width, height;
			Rectangle screenBounds = primaryScreen.Bounds;
			// Example: on a 1920×1080 screen the casts truncate to 960×540.
			width = (int)(screenBounds.Width * 0.5);
			height = (int)(primaryScreen.Bounds.Height * 0.5);
			//take 50% of screen width & height as default size
			return new Size(width, height);
		}
		private void OnShellExit(Object sender, ShellExitEventArgs args)
		{
			Close();
		}
		public void OnDeleteItem(string itemName)
		{
			_shell.OnDeleteItem(itemName);
		}
		public void ReleaseComReferences()
		{
			_shell.DetachFromScriptingEngine();
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs args)
		{
			// This handler runs for every close of the form, including the one OnShellExit starts,
			// so each close detaches the shell.
			_shell.DetachFromScriptingEngine();
			this.Dispose();
		}
	}
}
