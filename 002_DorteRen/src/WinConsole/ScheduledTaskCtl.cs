/*
 * A tree of scheduled tasks (LD_TASK): an all-tasks node and one node per console user, each
 * holding task nodes. Task nodes are dragged as "DorteRen.WinConsole.TaskNode".
 */
using System;
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	public class ScheduledTaskCtl : UserControl
	{
		protected TreeView tvTasks = new TreeView();
		private SingleDatabase m_Database = null;
		public AllTaskNode AllNode = null;
		private TreeNode m_UsersNode = null;

		public ScheduledTaskCtl()
		{
			tvTasks.Dock = DockStyle.Fill;
			tvTasks.HideSelection = false;
			tvTasks.ItemDrag += new ItemDragEventHandler(tvTasks_ItemDrag);
			Controls.Add(tvTasks);
		}

		/// <summary>Setting it rebuilds the tree: the all-tasks node and a node per console user.</summary>
		public virtual SingleDatabase Database
		{
			get { return m_Database; }
			set
			{
				m_Database = value;
				BuildTree();
			}
		}

		private void BuildTree()
		{
			tvTasks.Nodes.Clear();
			AllNode = null;
			m_UsersNode = null;
			if (m_Database == null) return;
			AllNode = new AllTaskNode();
			tvTasks.Nodes.Add(AllNode);
			m_UsersNode = tvTasks.Nodes.Add("Users");
			ConsoleUser[] users = m_Database.GetAllConsoleUserObjects();
			if (users != null)
				foreach (ConsoleUser u in users)
					m_UsersNode.Nodes.Add(new UserTaskUserNode(u.Idn, u.UserName));
			AllNode.Expand();
		}

		/// <summary>Puts every scheduled task under the all-tasks node and under its owner.</summary>
		public void LoadAllTasks()
		{
			BuildTree();
			if (m_Database == null) return;
			ScheduledTask[] tasks = m_Database.GetAllTaskObjects();
			if (tasks == null) return;
			foreach (ScheduledTask t in tasks)
			{
				AllNode.Nodes.Add(new TaskNode(t));
				UserTaskUserNode un = GetUserNode(t.ConsoleUserIdn);
				if (un != null)
					un.Nodes.Add(new TaskNode(t));
			}
		}

		public UserTaskUserNode GetUserNode(int consoleUserIdn)
		{
			if (m_UsersNode == null) return null;
			foreach (TreeNode nd in m_UsersNode.Nodes)
			{
				UserTaskUserNode un = nd as UserTaskUserNode;
				if (un != null && un.ConsoleUserIdn == consoleUserIdn)
					return un;
			}
			return null;
		}

		/// <summary>Text dropped from another program names a task: its node is selected.</summary>
		public void DragFromOutside(string text)
		{
			if (AllNode == null || text == null) return;
			foreach (TreeNode nd in AllNode.Nodes)
				if (nd is TaskNode && ((TaskNode)nd).Task.TaskName == text.Trim())
				{
					tvTasks.SelectedNode = nd;
					return;
				}
		}

		private void tvTasks_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TaskNode tn = e.Item as TaskNode;
			if (tn != null)
				DoDragDrop(new DataObject("DorteRen.WinConsole.TaskNode", tn), DragDropEffects.Copy);
		}
	}

	public class TaskNode : TreeNode
	{
		public ScheduledTask Task;

		public TaskNode(ScheduledTask task) : base(task.TaskName)
		{
			Task = task;
		}
	}

	public class AllTaskNode : TreeNode
	{
		public AllTaskNode() : base("All Tasks")
		{
		}
	}

	public class UserTaskUserNode : TreeNode
	{
		public int ConsoleUserIdn;

		public UserTaskUserNode(int consoleUserIdn, string userName) : base(userName)
		{
			ConsoleUserIdn = consoleUserIdn;
		}
	}
}
