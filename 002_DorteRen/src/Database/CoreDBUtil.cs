/*
 * Runs COREDBUTIL.EXE /BuildComponents from the Paths.Core directory and blocks until it exits,
 * optionally showing a looping progress dialog on a background thread meanwhile. Run starts the
 * dialog thread, waits for the process, then calls StopProgress. The flags m_started and m_done,
 * guarded by m_lock, cover the case where the process ends before the dialog is shown, so
 * StopProgress marshals Stop only after Execute got that far.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using SolneNix.Utility;
using DorteRen.Database.Properties;

namespace DorteRen.Database
{
	public class CoreDBUtil
	{
		private Thread m_th = null;
		private ProgressBarForm pFrm = new ProgressBarForm();
		private Form m_ctl = null;
		private readonly object m_lock = new object();
		private bool m_started = false;
		private bool m_done = false;

		public CoreDBUtil()
		{
			m_th = new Thread(new ThreadStart(this.Execute));
			m_th.IsBackground = true;
			m_th.Name = "ExecuteConfig"; 
		}

		public bool Run(bool bShow, Form ctl)
		{
			m_ctl = ctl;
			string t = Paths.Core();
			if(t.Length == 0)
				return false;

			t+="COREDBUTIL.EXE";
			if(File.Exists(t) == false)
				return false;

			lock(m_lock)
			{
				m_started = false;
				m_done = false;
			}

			if(bShow)
			{
				// A Thread can be started only once, so a second Run with bShow creates a fresh
				// thread and form.
				if(m_th.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					pFrm = new ProgressBarForm();
					m_th = new Thread(new ThreadStart(this.Execute));
					m_th.IsBackground = true;
					m_th.Name = "ExecuteConfig"; 
				}
				m_th.Start();
			}
			
			try
			{									
				using(Process execProcess = Process.Start(t,"/BuildComponents"))
				{
					execProcess.WaitForExit();
				}
				StopProgress();
			
				return true;
			}
			catch(Exception)
			{
				// When the start or the wait fails, the dialog is still stopped, and Run then
				// waits up to one second for the dialog thread.
				if(m_th.IsAlive)
				{
					if(pFrm != null)
						StopProgress();
					if(m_th.IsAlive)
						m_th.Join(1000);
				}
				return false;
			}
		}

		private void Execute()
		{
			pFrm.Message = Resources.Running_database_setup_please;
			pFrm.Text = Resources.Database_Setup;
			// Reading Handle creates the window on this thread before m_started is set, so a
			// StopProgress that sees m_started has a handle to Invoke on.
			IntPtr h = pFrm.Handle;
			lock(m_lock)
			{
				if(m_done)
					return;
				m_started = true;
			}
			pFrm.Start();
			pFrm.ShowDialog();
		}

		private void StopProgress()
		{
			lock(m_lock)
			{
				m_done = true;
				if(!m_started)
					return;
			}
			pFrm.Invoke(new MethodInvoker(pFrm.Stop));
		}

		private class ProgressBarForm : System.Windows.Forms.Form
		{
			private System.Windows.Forms.ProgressBar progressBar1;
			private System.Windows.Forms.Label lblMessage;
			private System.Windows.Forms.Timer timer1;
			private System.ComponentModel.IContainer components;

			public string Message
			{
				get{ return lblMessage.Text; }
				set{ lblMessage.Text = value; }
			}

			public System.Windows.Forms.Timer Timer1
			{
				get{ return timer1; }
			}

			public System.Windows.Forms.ProgressBar Bar
			{
				get{ return progressBar1; }
			}
		
			public ProgressBarForm()
			{
				InitializeComponent();
			}
		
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

			#region Windows Form Designer generated code
			public void Start()
			{
				timer1.Enabled = true;
			}

			private void InitializeComponent()
			{
				this.components = new System.ComponentModel.Container();
				this.progressBar1 = new System.Windows.Forms.ProgressBar();
				this.lblMessage = new System.Windows.Forms.Label();
				this.timer1 = new System.Windows.Forms.Timer(this.components);
				this.SuspendLayout();
				// 
				// progressBar1
				// 
				this.progressBar1.Location = new System.Drawing.Point(8, 56);
				this.progressBar1.Maximum = 30;
				this.progressBar1.Name = "progressBar1";
				this.progressBar1.Size = new System.Drawing.Size(272, 16);
				this.progressBar1.TabIndex = 0;
				// 
				// lblMessage
				// 
				this.lblMessage.Location = new System.Drawing.Point(16, 8);
				this.lblMessage.Name = "lblMessage";
				this.lblMessage.Size = new System.Drawing.Size(256, 32);
				this.lblMessage.TabIndex = 1;
				// 
				// timer1
				// 
				this.timer1.Interval = 500;
				this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
				// 
				// ProgressBarForm
				// 
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.ClientSize = new System.Drawing.Size(292, 93);
				this.ControlBox = false;
				this.Controls.Add(this.lblMessage);
				this.Controls.Add(this.progressBar1);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.Name = "ProgressBarForm";
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.Text = "ProgressBar";
				this.ResumeLayout(false);

			}
			#endregion

			private void timer1_Tick(object sender, System.EventArgs e)
			{
				int value =progressBar1.Value +1;
				// With Maximum 30, the bar counts up to 29 and wraps to 0 at 30, looping until
				// Stop.
				progressBar1.Value =value % progressBar1.Maximum;
				Refresh();
			}

			public void Stop()
			{
				timer1.Enabled = false;
				progressBar1.Value = progressBar1.Maximum;
				progressBar1.Refresh();
				System.Threading.Thread.Sleep(500);
				// Hiding the modal form ends ShowDialog in Execute, which lets the background
				// thread finish.
				this.Hide();
			}
		}
	}
}
