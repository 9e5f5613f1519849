/*
 * Decides whether the console may show dialogs and routes every message box through that check.
 * When no main form exists, each ShowMessageBox overload writes its title and text to the rolling
 * log instead of showing a box, and returns OK as if the user had accepted.
 */
using System.Windows.Forms;
using CyviVia.ManagementSuite.StyledForm;
using CyviVia.ManagementSuite.WinConsole;
using CyviVia.ManagementSuite.Diagnostics;

public class UISuppression 
{
	public static bool CanShowUI()
	{
		//False only if we're called from winconsole.exe:configurationWizard.
		//Mostly used to suppress a warning message. Other suppressed messages
		//are generally the error type and there are so many places in the code
		//that trying to make sure we show them is not worth it.
		return Global.MainForm != null;
	}

	public static void Log(string fmt, params object[] args)
	{
		// Logging failures are swallowed, so suppressing a dialog can never throw back to the
		// caller.
		try
		{
			RollingLog.Log(fmt, args);
		}
		catch
		{
		}
	}

	public static DialogResult ShowMessageBox(string text, string title, MessageBoxButtons buttons,
			MessageBoxIcon icon)
	{
		if (CanShowUI())
		{
			return StyledMessageBox.Show(text, title, buttons, icon);
		}
		Log("Suppressed messagebox, title: {0}, text: {1}", title, text);
		// OK is returned whatever buttons were requested, so a caller that asked for Yes/No never
		// sees Yes or No while boxes are suppressed.
		return DialogResult.OK;
	}

	public static DialogResult ShowMessageBox(string caption)
	{
		if (CanShowUI())
		{
			return StyledMessageBox.Show(caption);
		}
		Log("Suppressed messagebox, text: {0}", caption);
		return DialogResult.OK;
	}

	public static DialogResult ShowMessageBox(string text, string title)
	{
		if (CanShowUI())
		{
			return StyledMessageBox.Show(text, title, System.Windows.Forms.MessageBoxButtons.OK,
				System.Windows.Forms.MessageBoxIcon.None,
				System.Windows.Forms.MessageBoxDefaultButton.Button1);
		}
		Log("Suppressed messagebox, title: {0}, text: {1}", title, text);
		return DialogResult.OK;
	}
}
