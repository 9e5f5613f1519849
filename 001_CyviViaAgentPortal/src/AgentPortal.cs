/*
 * Runs as a Windows service that accepts local .NET Remoting calls and runs named jobs on
 * background threads. Each job's state is kept in the static JobList. A call reaches StartJob,
 * which stores or replaces a TaskData entry under the caller's identifier and starts a thread
 * named after that identifier. JobThreadProc uses that name to find its entry, dispatches on the
 * action number to one Process* helper, and writes the results back only if the entry was not
 * replaced meanwhile. A timer sweeps JobList and drops entries whose check time is older than
 * CleanupTimeout minutes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Timers;

namespace CyviVia.AgentPortal
{
	public class AgentPortal : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public const int CleanupTimeout=3;
        /// <summary>
        /// Shared by remoting calls, job threads and the timer; it stays null until OnStart creates
        /// it, which is why ElapsedTimer tests for null.
        /// </summary>
        public static NamedCollection JobList;
		private System.Timers.Timer CleanupTimer;

		[DllImport( "kernel32.dll", CharSet = CharSet.Auto )]
		public static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport( "kernel32.dll", CharSet = CharSet.Auto)]
		public static extern bool FreeLibrary(IntPtr lib);

		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
		
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new AgentPortal() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "Quamenia LDSM Agent Portal";
		}

		public AgentPortal()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.ServiceName = "Quamenia LDSM Agent Portal";
			this.CanStop = true;                                                    
			this.CanPauseAndContinue = true;                                        
			this.AutoLog = true;		
			CleanupTimer = new System.Timers.Timer();
			// 3*60*1000 ms is three minutes, the same span as CleanupTimeout but written out here,
			// so changing one does not change the other.
			CleanupTimer.Interval = 3*60*1000;
			CleanupTimer.Elapsed += new ElapsedEventHandler(ElapsedTimer);
			CleanupTimer.Stop();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Set things in motion so your service can do its work.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			// Set up a remotable object
			TcpChannel tcpChannel = new TcpChannel((IDictionary)(( new Dictionary<string, object>() { { "bindTo", "127.0.0.1" }, { "port", 0 } })), null, null );
			// bindTo keeps the listener on the loopback address, so only local callers connect;
			// port 0 lets the system pick a free port, learned afterwards through GetUrlsForUri.
			ChannelServices.RegisterChannel(tcpChannel, false);
            
			// SingleCall builds a new IAgentPortal object per call, so nothing survives between
			// calls except what lives in the static JobList.
			RemotingConfiguration.RegisterWellKnownServiceType(
				Type.GetType("CyviVia.AgentPortal.IAgentPortal"),
				"LDSM",
				WellKnownObjectMode.SingleCall);

			RemotingConfiguration.ApplicationName = "CyviViaAgentPortal";

			// The first channel URL, with the object URI "/LDSM" appended, is the address that
			// gets published.
			string[] urls=tcpChannel.GetUrlsForUri("CyviViaAgentPortal");
			if(urls.Length>=1)
				IAgentPortalBase.PublishChannelURL(urls[0]+"/LDSM");

			JobList=new NamedCollection();

            if (CleanupTimer.Enabled == false)
			    CleanupTimer.Start();
		}
 

		/// <summary>
		/// Stop this service.
		/// </summary>
		protected override void OnStop()
		{
			CleanupTimer.Stop();
			return;
		}

		private void ElapsedTimer(object sender, ElapsedEventArgs e)
		{
			if(JobList!=null)
			{
				if(JobList.Count>0)
				{
					// Stopped during the sweep so an overlapping Elapsed event cannot start a
					// second sweep on another thread; restarting below begins a fresh interval.
					CleanupTimer.Stop();
					// This is the same object NamedCollection locks on, so Add and Remove from
					// other threads wait for the sweep, while the Remove calls here re-enter the
					// lock already held.
					lock(JobList)
					{
						try
						{
							// Keys are gathered first and removed in a second loop, because
							// removing entries while enumerating would make the enumerator throw.
							ArrayList expiredIdentifiers=new ArrayList();
						
							DateTime now=DateTime.Now;
							foreach(string identifier in JobList)
							{
								// An entry last checked at minute 10 is kept at minute 12 and
								// removed at minute 14, once minute 13 has passed.
								if(JobList[identifier]._checkTime.AddMinutes(Convert.ToDouble(CleanupTimeout)).Ticks<now.Ticks)
									expiredIdentifiers.Add(identifier);
							}
							foreach(string identifier in expiredIdentifiers)
							{
								JobList.Remove(identifier);
							}
						}
						catch{}
					}
					CleanupTimer.Start();
				}

			}
		}

		#region JobData Utilities

        public static void StartJob(string identifier,int action,string target,string[] commands,bool bReplace, bool isEngineAgent)
        {
            // JobThreadProc finds its TaskData only through the thread name, so the name must be
            // set and the entry stored before Start.
            Thread thread=new Thread(new ThreadStart(JobThreadProc));
            thread.Name=identifier;
            
            // Replacing keeps the same TaskData object under the key but aborts its old thread and
            // raises its instance number, marking any old run as stale.
            if(bReplace)
                JobList.Replace(identifier,action,target,commands,thread, isEngineAgent);
            else
                JobList.Add(identifier,action,target,commands,thread, isEngineAgent);

            thread.Start();
        }
		
		///<summary>
		///
		/// @brief The Thread Procedure that asynchronously invokes the action.
		///
		/// @return nothing
		///
		///   function JobThreadProc
		///
		///  <para>
		/// An asynchrnous SOAP call
		/// has been made to execute the callers request. This function will start a
		/// new thread that will reply back to the caller in the future when the
		/// result is known.
		/// </para>
		///
		///   PURPOSE:	Invoke request and save result.
		///</summary>
		///
		private static void JobThreadProc()
		{
			// A missing entry means the job was cancelled or removed before the thread got here,
			// so it exits without work.
			TaskData tdRef=JobList[Thread.CurrentThread.Name];

            if(tdRef==null)return;

			// The work runs on a shallow copy whose _instance stays the value this run started
			// with, even if a Replace reinitializes the shared entry.
			TaskData td=tdRef.Clone();

			string[] data=new string[td._commands.Length];

            bool bSuccess=true;

            if(td._action==0) // default to parsing as the Chassis ptype
            {
                bSuccess=ProcessChassisAction(td,data);
            }
            else if(td._action==1)
            {
                bSuccess=ProcessRunProgramAction(td,tdRef,data);
			}
			else if(td._action==2)
			{
                bSuccess=ProcessLDProviderAction(td,data);
			}
			else if(td._action==3)
			{
				bSuccess=ProcessDriveThresholdAction(td,data);
			}
			else if(td._action==4)
			{
				bSuccess=ProcessMemoryThresholdAction(td,data);
			}

            // Looked up again because the entry may have been removed or replaced while the helper
            // ran; matching instance numbers stop an old run from overwriting a newer job's
            // results.
            tdRef=JobList[Thread.CurrentThread.Name];
			if((tdRef!=null) && (tdRef._instance==td._instance)) // De-referenced instance?
			{
				tdRef._doneTime=DateTime.Now;
				tdRef._data= data;
				tdRef._success=bSuccess;
			}
		}


        private static bool ProcessChassisAction(TaskData td, string[] data)
        {
            DACWrapper dac=new DACWrapper();
            dac.ModuleName = "snmp.dac";		

            bool bSuccess = dac.LoadModule();

            if(bSuccess)
            {
                int i=0;
                foreach(string command in td._commands)
                {
                    // The module is initialized around each command; a failed Initialize stops the
                    // loop, leaving later slots null and the job failed.
                    bSuccess=dac.Initialize();
                    if(!bSuccess)
                        break;
                    dac.AddCommandParameter("ADDR", td._target);
                    dac.AddCommandParameter("COMM", IAgentPortalBase.ChassisCommunityName);
                    dac.AddCommandParameter("SGET", command);
                    dac.CommandProcess();

                    data[i++]=dac.ResultString;

                    dac.Uninitialize();
                }
                dac.UnloadModule();
            }

            return bSuccess;
        }

		private static bool ProcessRunProgramAction(TaskData td, TaskData tdRef, string[] data)
		{
			bool bSuccess = true;
			int i = 0;
			foreach(string command in td._commands)
			{
				try
				{
					Process localProcess = new Process();
					localProcess.StartInfo.UseShellExecute = false;
					localProcess.StartInfo.RedirectStandardOutput = true;

					// Any target other than these two returns false before a process starts,
					// though an empty command list returns true without reaching this check.
					if ( (td._target != "ping.exe") && ( td._target != "tracert.exe") )
					{
						return false;
					}

					localProcess.StartInfo.FileName = td._target;
					localProcess.StartInfo.Arguments = command;

					localProcess.Start();
					// Console programs write in the OEM code page, so output is decoded with the
					// current culture's OEM page.
					Encoding outputCode = Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
					StreamReader localStreamReader = new StreamReader(localProcess.StandardOutput.BaseStream,outputCode);
					try
					{
						string inputLine;
						while((inputLine=localStreamReader.ReadLine()) != null)
						{
							if(inputLine.Length>0)
							{
								// The slot starts null and concatenation treats null as empty, so
								// the first line becomes the slot's text; blank lines are dropped
								// and each kept line ends with CRLF.
								data[i]+= inputLine + "\r\n";
                                // Publishing the array as output arrives lets GetStatusData show
                                // partial output; the instance check keeps a replaced run away
                                // from the new job.
                                if(td._instance==tdRef._instance)
                                    tdRef._data=data;
							}
						}
					}
					catch
					{
					}
					localStreamReader.Close();
					localProcess.WaitForExit();
					bSuccess=bSuccess && (localProcess.ExitCode==0);
					i++;
				}
				catch(Exception ex)
				{
					data[0]=ex.ToString();
					bSuccess=false;
					break;
				}
			}
			return bSuccess;

		}

		private static bool ProcessLDProviderAction(TaskData td, string[] data)
		{
			int i=0;
			string vPage;
			StringBuilder sb = new StringBuilder();
			
			foreach(string command in td._commands)
			{
                try
                {
					string s =String.Empty;
					int size = 0;
					CBA8Interface.CBA8InterfaceClient cba8Xfer = new CBA8Interface.CBA8InterfaceClient();
					if ( cba8Xfer != null )
					{
						cba8Xfer.enableNTLM = false;
						cba8Xfer.enableNTRPC = false;
						cba8Xfer.enableSSH = false;
						cba8Xfer.initRAXfer();
						if ( td._isEngineAgent == true )
						{
							vPage = "/CommonMonitor/ldprov.cgi";
						}
						else
						{
							vPage = "/LDClient/ldprov.cgi";
						}
						// A result of 0 stores the response; otherwise the slot stays null but the
						// index still advances so results line up with commands.
						if (cba8Xfer.RAXferRequestEx(td._target, "GET",vPage + command,  String.Empty,  null, String.Empty, size, ref s) == 0 )
						{
							data[i++] = s;
						}
						else
							i++;
					}
                }
                catch(Exception ex)
                {
                    data[0]=ex.ToString();
                    return false;
                }
			}
			return(true);
		}

		private static bool ProcessDriveThresholdAction(TaskData td, string[] data)
		{
			int i=0;

			foreach(string command in td._commands)
			{
				// Each command is passed as the host name, while the target goes into the query
				// string and is also sent as the POST body.
				if (SetThreshold(command,"/LDClient/ldprovset.cgi/drives/usage/thresholds/group?"+td._target+"&ln=EN",td._target)==0)
				{
					data[i++]="<target name=\""+command+"\" result=\"Action.SetThreshold.drives.Success\"/>";
				}
				else
				{
					data[i++]="<target name=\""+command+"\" result=\"Action.SetThreshold.drives.Failure\"/>";
				}
			}

			return(true);
		}

		private static bool ProcessMemoryThresholdAction(TaskData td, string[] data)
		{
			int i=0;

			foreach(string command in td._commands)
			{
				if (SetThreshold(command,"/LDClient/ldprovset.cgi/vmemory/thresholds?"+td._target+"&ln=EN",td._target)==0)
				{
					data[i++]="<target name=\""+command+"\" result=\"Action.SetThreshold.memory.Success\"/>";
				}
				else
				{
					data[i++]="<target name=\""+command+"\" result=\"Action.SetThreshold.memory.Failure\"/>";
				}
			}

			return(true);
		}

		private static int SetThreshold(string HostName, string ppage, string content)
		{
			int errCode = 0;
			// A null content sends nothing and returns 0, which callers read as success.
			if (content != null)
			{
				// Content-Length counts the ASCII bytes of the body, so "abc" gives
				// "Content-Length: 3".
				byte[] content_chars = System.Text.Encoding.ASCII.GetBytes(content);
				if ( content_chars != null ) 
				{
					CBA8Interface.CBA8InterfaceClient cba8Xfer = new CBA8Interface.CBA8InterfaceClient();
					if ( cba8Xfer != null )
					{
						cba8Xfer.enableNTLM = false;
						cba8Xfer.enableNTRPC = false;
						cba8Xfer.enableSSH = false;
						string hdrs;
						hdrs = "Content-Length: " + content_chars.Length.ToString() + "\r\nAccept-Types: */*\r\n";
						errCode = cba8Xfer.RAXferRequestEx(HostName, "POST", ppage, hdrs, content_chars, "", 0, "");
					}
				}
			}
			return errCode;
		}
		#endregion

     }
}
