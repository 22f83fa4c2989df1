using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EW
{
	/// <summary>
	/// The status window of a run (a label, a log, a progress bar and a Cancel button), the questions
	/// asked during a run, and the command lines a run executes. Every member works when the window
	/// was never shown; messages still go to standard output.
	/// </summary>
	internal class AGPStatus
	{
		private Form m_Form = null;
		private Label m_Label = null;
		private TextBox m_Log = null;
		private ProgressBar m_Progress = null;
		private bool m_Cancelled = false;
		// The bar's position in percent, kept fractional so that the steps of UpdateProgress add up
		private double m_Percent = 0;

		private bool IsShown
		{
			get { return m_Form != null && !m_Form.IsDisposed; }
		}

		#region "Window"

		/// <summary>
		/// Opens the window (or reuses the open one) with the text as title and status line. hWnd is
		/// the caller's window: when it is a form of this process, it owns the window.
		/// </summary>
		internal void ShowStatus2(int hWnd, string text)
		{
			m_Cancelled = false;
			m_Percent = 0;
			if (!IsShown)
			{
				m_Form = new Form();
				m_Form.ClientSize = new Size(480, 300);
				m_Form.StartPosition = FormStartPosition.CenterScreen;
				m_Form.ControlBox = false;
				m_Form.ShowInTaskbar = false;
				m_Log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
				Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, Height = 30 };
				cancel.Click += (sender, e) => { m_Cancelled = true; };
				m_Progress = new ProgressBar { Minimum = 0, Maximum = 100, Dock = DockStyle.Top, Height = 20 };
				m_Label = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft };
				// Docking goes from the last added control to the first: the label on top, the bar
				// below it, the button at the bottom and the log filling the rest
				m_Form.Controls.Add(m_Log);
				m_Form.Controls.Add(cancel);
				m_Form.Controls.Add(m_Progress);
				m_Form.Controls.Add(m_Label);
			}
			m_Form.Text = text;
			m_Label.Text = text;
			m_Progress.Value = 0;
			if (!m_Form.Visible)
			{
				Control owner = (hWnd == 0) ? null : Control.FromHandle(new IntPtr(hWnd));
				if (owner != null)
					m_Form.Show(owner);
				else
					m_Form.Show();
			}
			Application.DoEvents();
		}

		// The status line
		internal void DispStatus(string text)
		{
			if (!IsShown)
				return;
			m_Label.Text = text;
			Application.DoEvents();
		}

		/// <summary>
		/// Writes the text to standard output and adds it to the window's log; bClear empties the
		/// log first.
		/// </summary>
		internal void SendMessage(string text, bool bClear)
		{
			Console.Write(text);
			if (!IsShown)
				return;
			if (bClear)
				m_Log.Clear();
			m_Log.AppendText(text);
			Application.DoEvents();
		}

		// Sets the bar to the percentage
		internal void ShowProgress(int percent)
		{
			m_Percent = Math.Max(0, Math.Min(100, percent));
			SetProgress();
		}

		// Moves the bar on by one of AGPVars.gen_count_all steps
		internal void UpdateProgress()
		{
			if (AGPVars.gen_count_all > 0)
				m_Percent = Math.Min(100, m_Percent + 100.0 / AGPVars.gen_count_all);
			SetProgress();
		}

		private void SetProgress()
		{
			if (!IsShown)
				return;
			m_Progress.Value = (int)m_Percent;
			Application.DoEvents();
		}

		/// <summary>
		/// True once Cancel was pressed (which then sets PROJ.Cancelled) or PROJ.Cancelled is set.
		/// </summary>
		internal bool StatusIsCancelled()
		{
			if (IsShown)
				Application.DoEvents(); // Take a pending click on Cancel
			if (m_Cancelled && AGPVars.PROJ != null)
				AGPVars.PROJ.Cancelled = true;
			return m_Cancelled || (AGPVars.PROJ != null && AGPVars.PROJ.Cancelled);
		}

		// Closes the window; a Cancel pressed in it still reaches PROJ.Cancelled
		internal void CloseStatus()
		{
			if (m_Cancelled && AGPVars.PROJ != null)
				AGPVars.PROJ.Cancelled = true;
			if (IsShown)
			{
				m_Form.Close();
				m_Form.Dispose();
			}
			m_Form = null;
			m_Cancelled = false;
			m_Percent = 0;
		}

		/// <summary>
		/// Asks with one button a label of the comma list, in order, and returns the 0-based index of
		/// the button pressed, -1 when the question was closed. The form is modal (ShowDialog), so it is
		/// in Application.OpenForms and its buttons (in a panel) carry the labels as Text and Name.
		/// </summary>
		internal int ShowStatus3(string title, string text, string buttons)
		{
			int pressed = -1;
			using (Form dialog = new Form())
			{
				dialog.Text = title;
				dialog.ClientSize = new Size(420, 150);
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MaximizeBox = false;
				dialog.MinimizeBox = false;
				dialog.ShowInTaskbar = false;
				dialog.StartPosition = FormStartPosition.CenterScreen;
				Label label = new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(10) };
				FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6) };
				string[] labels = (buttons ?? string.Empty).Split(',');
				for (int i = 0; i < labels.Length; i++)
				{
					int index = i;
					Button button = new Button { Text = labels[i].Trim(), Name = labels[i].Trim(), AutoSize = true };
					button.Click += (sender, e) => { pressed = index; dialog.Close(); };
					panel.Controls.Add(button);
				}
				dialog.Controls.Add(label);
				dialog.Controls.Add(panel);
				if (IsShown)
					dialog.ShowDialog(m_Form);
				else
					dialog.ShowDialog();
			}
			return pressed;
		}

		#endregion "Window"

		#region "Commands"

		/// <summary>
		/// Runs the command line in the folder (the current folder when it does not exist), waits, and
		/// returns its standard output followed by its standard error, lines ending in CR/LF as the
		/// callers parse them.
		/// </summary>
		internal string ExecuteCommand(string cmd, string folder)
		{
			using (Process process = new Process { StartInfo = CommandStartInfo(cmd, folder) })
			{
				process.Start();
				Task<string> error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (output + error.Result).Replace("\r\n", "\n").Replace("\n", "\r\n");
			}
		}

		/// <summary>
		/// Runs the command line in the folder as ExecuteCommand does, sending each line of its output
		/// to SendMessage as it comes.
		/// </summary>
		internal void ExecuteSend(string cmd, string folder)
		{
			// The lines arrive on other threads; the window is fed from this one
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			using (Process process = new Process { StartInfo = CommandStartInfo(cmd, folder) })
			{
				process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
				process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				while (!process.WaitForExit(50))
				{
					SendLines(lines);
					if (IsShown)
						Application.DoEvents();
				}
				process.WaitForExit(); // Until the output has been read to its end
				SendLines(lines);
			}
		}

		private void SendLines(ConcurrentQueue<string> lines)
		{
			string line;
			while (lines.TryDequeue(out line))
				SendMessage(line + "\r\n", false);
		}

		/// <summary>
		/// The command line through the shell: on Unix /bin/sh -c with "\" turned into "/", on Windows
		/// cmd.exe /c.
		/// </summary>
		private static ProcessStartInfo CommandStartInfo(string cmd, string folder)
		{
			ProcessStartInfo info = new ProcessStartInfo();
			if (Path.DirectorySeparatorChar == '/')
			{
				info.FileName = "/bin/sh";
				info.Arguments = "-c '" + cmd.Replace('\\', '/').Replace("'", "'\\''") + "'";
			}
			else
			{
				info.FileName = "cmd.exe";
				info.Arguments = "/s /c \"" + cmd + "\"";
			}
			string dir = common.NativePath(folder);
			info.WorkingDirectory = (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) ? dir : Environment.CurrentDirectory;
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.StandardOutputEncoding = Encoding.UTF8;
			info.StandardErrorEncoding = Encoding.UTF8;
			return info;
		}

		#endregion "Commands"
	}
}
