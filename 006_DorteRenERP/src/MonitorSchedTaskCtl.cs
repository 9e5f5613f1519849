/*
 * Lists the scheduled tasks chosen for monitoring in the inherited task tree and keeps the tree
 * matched to the monitor table. Assigning Database wraps it in a MonitorSchedTaskDatabase and
 * loads the stored entries; dropping a task node adds an entry, and DeleteTask removes one. Each
 * entry is shown twice, under the all-tasks node and under its owner's user node, and the two
 * copies are paired through MonitorIdn.
 */
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.WinConsole;
using SolneNix.QuabeRex;
using SolneNix.Utility;

namespace DorteRen.ERP
{
	#region taskctl
	/// <summary>
	/// Summary description for MonitorSchedTaskCtl.
	/// </summary>
	public class MonitorSchedTaskCtl : ScheduledTaskCtl
	{
		private System.ComponentModel.IContainer components = null;
		public override SingleDatabase Database 
		{
			get 
			{
				return base.Database;
			}
			set 
			{
				base.Database = value;
				SingleDatabase sdb = value;
				// The monitor database is rebuilt on every assignment, but tasks are loaded only
				// for a non-null value.
				m_scheddb = new MonitorSchedTaskDatabase(ref sdb);
											
				if (value != null)
					LoadTasks();
			}
		}

		private System.Windows.Forms.Label label1;
		private MonitorSchedTaskDatabase m_scheddb = null;

		public System.Windows.Forms.TreeView Tasks
		{
			get
			{
				return this.tvTasks;
			}
		}

		public MonitorSchedTaskCtl()
		{
			InitializeComponent();

			this.tvTasks.AllowDrop = true;
			this.tvTasks.DragDrop += new DragEventHandler(tvTasks_DragDrop);
			this.tvTasks.DragEnter += new DragEventHandler(tvTasks_DragEnter);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitorSchedTaskCtl));
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tvTasks
			// 
			this.tvTasks.AllowDrop = true;
			resources.ApplyResources(this.tvTasks, "tvTasks");
			this.tvTasks.HideSelection = false;
			this.tvTasks.LineColor = System.Drawing.Color.Black;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// MonitorSchedTaskCtl
			// 
			this.Controls.Add(this.label1);
			this.Name = "MonitorSchedTaskCtl";
			resources.ApplyResources(this, "$this");
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.tvTasks, 0);
			this.ResumeLayout(false);

		}
		#endregion
		public void LoadTasks()
		{
			// Entries of type Task are resolved to their full scheduled task. If that fails, or
			// the entry has another type, a placeholder carrying only the name stands in, so every
			// entry still gets a node.
			MonitorScheduledTask[] tasks = m_scheddb.GetAllMonitorScheduledTasks();
			if (tasks != null)
			{
				for (int i = 0; i < tasks.Length; i++)
				{
					ScheduledTask st = null;
					if (tasks[i].TaskType == MonitorScheduledTask.MONTASKTYPE.Task)
						// load the scheduled task
						st = m_scheddb.Database.GetScheduledTask((int)tasks[i].TaskIdn);

					if (st == null)
					{
						// Create a fake one
						st = new ScheduledTask();
						st.TaskName = tasks[i].TaskName;
					}
					
					AddMonitorTask(st, (int)tasks[i].Idn);
				}
			}
		}

		private void tvTasks_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only task nodes dragged from a task tree get the Copy effect.
			if (e.Data.GetDataPresent("DorteRen.WinConsole.TaskNode"))
				e.Effect = DragDropEffects.Copy;

		}
		private void AddMonitorTask(ScheduledTask task, int iIdn)
		{
			// Two separate node objects are needed because a TreeNode can sit under only one
			// parent; the user copy is skipped when no node exists for the task's console user.
			MonitorTaskNode tn = new MonitorTaskNode(task, iIdn);
			if (AllNode != null)
				AllNode.Nodes.Add(tn);
			
			// Add to user node
			UserTaskUserNode un = GetUserNode(task.ConsoleUserIdn);
			if (un != null)
			{
				MonitorTaskNode tn2 = new MonitorTaskNode(task, iIdn);
				un.Nodes.Add(tn2);
			}
		}
		private void tvTasks_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent("DorteRen.WinConsole.TaskNode"))
				{
					TaskNode tn = (TaskNode)e.Data.GetData("DorteRen.WinConsole.TaskNode");
					if (tn != null)
					{
						MonitorScheduledTask mst = new MonitorScheduledTask();
						mst.TaskName = tn.Task.TaskName;
						mst.TaskType = MonitorScheduledTask.MONTASKTYPE.Task;
						mst.TaskIdn = tn.Task.Idn;

						// A task that is already monitored is skipped, so dropping it twice adds
						// nothing. On success the add fills mst.Idn, which becomes the nodes'
						// MonitorIdn.
						MonitorScheduledTask gettask = m_scheddb.GetMonitorScheduledTask(MonitorScheduledTask.MONTASKTYPE.Task, (int)mst.TaskIdn);
						// Not there yet
						if (gettask == null)
						{
							if (m_scheddb.AddMonitorScheduledTask(ref mst))
							{
								AddMonitorTask(tn.Task, mst.Idn);
							}
						}
					}
				}
				else if ( e.Data.GetDataPresent(DataFormats.Text)) 
				{
					// Plain text is handed to DragFromOutside; any exception during the drop is
					// reported to the user.
					DragFromOutside( (string) e.Data.GetData( DataFormats.Text ));
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
		}

		public void DeleteTask()
		{
			if (this.Tasks.SelectedNode == null)
				return;
			// Only MonitorTaskNode rows are deleted. The copy under the other parent is found by
			// MonitorIdn and removed, then the database row, and last the selected node itself.
			if (this.Tasks.SelectedNode.GetType() == typeof(MonitorTaskNode))
			{
				MonitorTaskNode tn = (MonitorTaskNode)this.Tasks.SelectedNode;
				if (tn.Parent.GetType() == typeof(AllTaskNode))
				{
					//Locate the task in the proper fixed automatic group
					UserTaskUserNode un = GetUserNode(tn.Task.ConsoleUserIdn);
					if (un != null)
					{
						for (int i = un.Nodes.Count - 1; i >= 0; i--)
						{
							MonitorTaskNode tn2 = (MonitorTaskNode)un.Nodes[i];
							if (tn2.MonitorIdn == tn.MonitorIdn)
								un.Nodes.Remove(tn2);
						}
					}

				}
				else
				{
					// Delete from the all tasks node
					for (int i = AllNode.Nodes.Count - 1; i >= 0; i--)
					{
						MonitorTaskNode tn2 = (MonitorTaskNode)AllNode.Nodes[i];
						if (tn2.MonitorIdn == tn.MonitorIdn)
							AllNode.Nodes.Remove(tn2);
					}
				}
			
				m_scheddb.DeleteMonitorScheduledTask((int)tn.MonitorIdn);
				tn.Parent.Nodes.Remove(tn);			
			}
		}
	}
	#endregion

	#region node
	public class MonitorTaskNode : TaskNode
	{
		/// <summary>
		/// Identifier of the monitor entry, separate from the scheduled task's own Idn; it holds
		/// NOT_EXIST until the constructor sets it.
		/// </summary>
		private int m_MonIdn = QuabeRex.NOT_EXIST;
		
		public int MonitorIdn
		{
			get
			{
				return m_MonIdn;
			}
			set
			{
				m_MonIdn = value;
			}
		}

		public MonitorTaskNode(ScheduledTask task, int iIdn) : base(task)
		{
			this.MonitorIdn = iIdn;
		}
	}
	#endregion
}
