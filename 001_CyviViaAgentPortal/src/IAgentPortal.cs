/*
 * Serves remote calls for the job service. Each call gets a fresh instance, so all job state is
 * read from and written to the static AgentPortal.JobList under the caller's identifier. A client
 * starts or restarts a job with Request, polls GetStatus or GetStatusData while it runs, and
 * collects it with GetResult, which also removes it; CancelRequest aborts it early. TaskData holds
 * one job's state, and NamedCollection is the keyed, locked store for those entries.
 */
using System;
using System.Collections.Specialized;
using System.Threading;

namespace CyviVia.AgentPortal
{
	public class IAgentPortal : IAgentPortalBase
	{
        public override bool Request(string identifier,
			IAgentPortalBase.ActionEnum action,
			string target,
			string command,
            bool isEngineAgent)
        {
            // Only this overload turns a null or empty target into "localhost"; the array overload
            // passes the target on unchanged.
            string[] cmdArray={command};
			if(target==null || target==string.Empty)
			{
				target = "localhost";
			}
            return Request(identifier,action,target,cmdArray,isEngineAgent);
        }


        public override bool Request(string identifier,
			IAgentPortalBase.ActionEnum action,
            string target,
			string[] cmdArray,
            bool isEngineAgent)
		{

            TaskData td;

            td=AgentPortal.JobList[identifier];
            if(td==null)
            {
                AgentPortal.StartJob(identifier,(int)action,target,cmdArray,false,isEngineAgent);
                return true;
            }
            else
            {
                // A repeat with the same target and commands starts nothing and only refreshes the
                // check time, and its action is not compared; a different target or command list
                // replaces the running job.
                if( (target!=td._target) || 
                    (CompareCommandList(td._commands,cmdArray)!=0)) 
                {
                    AgentPortal.StartJob(identifier,(int)action,target,cmdArray,true,isEngineAgent);
                    return true;
                }
                else
                    td._checkTime= DateTime.Now; // Essentially a double click at this point
            }

            return true;
		}


        public override IAgentPortalBase.StatusEnum GetStatus(string identifier)
		{
            TaskData td;
			
			td=AgentPortal.JobList[identifier];
            if(td==null)
                return IAgentPortalBase.StatusEnum.unknown;

            if(td._doneTime!=DateTime.MinValue)
            {
                if(td._success)
                    return IAgentPortalBase.StatusEnum.success;
                else
                    return IAgentPortalBase.StatusEnum.failed;
            }

            // Only pending jobs get their check time refreshed, so a finished job left uncollected
            // for CleanupTimeout minutes after its last refresh is swept away.
            td._checkTime=DateTime.Now;     // Let us know he is still out there with a call every so often

			return IAgentPortalBase.StatusEnum.pending;
		}


        public override string[] GetStatusData(string identifier)
        {
            TaskData td;
            
            td=AgentPortal.JobList[identifier];
            // Returns the live array, so a running program job may show partial output, while
            // other jobs show null until they finish.
            if(td!=null)
                return td._data;

            return null;
        }


		public override string[] GetResult(string identifier)
		{
			TaskData td;
			
			td=AgentPortal.JobList[identifier];

			// Results are handed out once: the entry is removed, so a second call, or a call
			// before completion, returns null.
			if( (td!=null) && (td._doneTime!=DateTime.MinValue) )
            {
                string[] data;
                data=td._data;

				AgentPortal.JobList.Remove(identifier); // AutoRemove after the call is complete
                
                return data;
            }
            return null;
			
		}


        public override bool CancelRequest(string identifier)
        {
            TaskData td;
			
			td=AgentPortal.JobList[identifier];
            if(td!=null)
            {
                // Aborts the job thread before removal; unknown identifiers still return true.
                td.StopThread();

				AgentPortal.JobList.Remove(identifier);

            }

            return true;
        }
	    		


        /// <summary>
        /// Length decides first, then the first differing element, so {"a"} against {"a","b"} gives
        /// -1; Request only checks zero against nonzero.
        /// </summary>
        private int CompareCommandList(string[] commands1, string[] commands2)
        {
            if(commands1.Length<commands2.Length)
                return -1;
            if(commands1.Length>commands2.Length)
                return 1;

            for(int i=0;i<commands1.Length;i++)
            {
                int similar=commands1[i].CompareTo(commands2[i]);
                if(similar!=0)
                    return similar;
            }

            return 0;
        }

	}


#region Utility Classes

    public class TaskData 
    {
        /// <summary>
        /// Counts replacements of this entry; job threads compare their snapshot's value with it to
        /// learn that they were superseded.
        /// </summary>
        public int _instance;
        public int _action;
        public string _target;
        public string[] _commands;
        public Thread _thread;
		public DateTime _checkTime;
		public DateTime _doneTime;
        public string[] _data;
		public bool _success;
        public bool _isEngineAgent;

        public TaskData(int action, string target,string[] commands, Thread thread, bool isEngineAgent)
        {
            Init(action, target, commands, thread, isEngineAgent);
        }

        public TaskData Clone()
        {
            // The copy shares the arrays and the thread reference but keeps its own field values,
            // such as _instance.
            return (TaskData)MemberwiseClone();
        }

        private void Init(int action, string target, string[] commands, Thread thread, bool isEngineAgent)
        {
            _instance=0;
            _action=action;
            _target=target;
            _commands=commands;
            _thread=thread;
            // Setting the check time at creation gives a new job a full CleanupTimeout before its
            // first poll.
            _checkTime= DateTime.Now;   // Don't dish this guy out right away!
            _doneTime= DateTime.MinValue;
            _data = null;
			_success=false;
            _isEngineAgent = isEngineAgent;
        }

        public void Replace(int action, string target,string[] commands, Thread thread, bool isEngineAgent)
        {
            // Init resets _instance to 0, so the increased value is saved first and restored
            // afterwards; an entry at 2 becomes 3.
            int newInstance=_instance+1; // save it
            StopThread();

            Init(action,target,commands,thread, isEngineAgent);

            _instance=newInstance;
        }

        public void StopThread()
        {
            try 
            {
                // Waits up to one second after Abort; exceptions are swallowed, including the one
                // raised when _thread is already null from an earlier stop.
                _thread.Abort();
                _thread.Join(1000); // Wait to be left alone
            }
            catch{}

            _thread=null;
        }


    }


    public class NamedCollection :  NameObjectCollectionBase 
    {
		public NamedCollection() 
		{
		}

		// Get the TaskData instance with the specified key.
		public TaskData this[string key] 
		{
			get 
			{
				return (TaskData) BaseGet(key);
			}
			set 
			{
				BaseSet(key, value);
			}
		}

		// Get an array with all the values
		public Array AllValues 
		{
			get 
			{
				return BaseGetAllValues();
			}
		}

		// Whether the collection contains entries with non-null keys
		public bool HasKeys 
		{
			get 
			{
				return BaseHasKeys();
			}
		}

		// Add a TaskData instance.
		public void Add(string key, TaskData value) 
		{
            // The cleanup sweep locks this same object, so additions and removals wait until a
            // sweep finishes.
            lock(this)
            {
			    BaseAdd(key, value);
            }
		}

        // Add a TaskData instance.
		public void Add(string key,int action, string target, string[] commands, Thread thread, bool isEngineAgent) 
		{
            TaskData value=new TaskData(action,target,commands,thread, isEngineAgent);
            lock(this)
            {
			    BaseAdd(key, value);
            }
		}

        public void Replace(string key,int action, string target, string[] commands, Thread thread, bool isEngineAgent)
		{
			// The lookup runs outside the lock; an existing entry is updated in place under its
			// own lock, so the same object stays under the key.
			TaskData td=this[key];
            
			if(td==null)
			{
                td = new TaskData(action,target,commands,thread, isEngineAgent);
                lock(this)
                {
				    BaseAdd(key, td);
                }
				return;
			}

			lock(td)
			{
				td.Replace(action,target,commands,thread, isEngineAgent);
			}

        }


		// Remove a TaskData instance, specified by the key.
		public void Remove(string key) 
		{
            lock(this)
            {
			    BaseRemove(key);
            }
		}

		// Remove a TaskData instance, specified by the index.
		public void Remove(int index) 
		{
            lock(this)
            {
			    BaseRemoveAt(index);
            }
		}

		// Clear all Entries
		public void Clear() 
		{
            lock(this)
            {
			    BaseClear();
            }
		}
	}


#endregion
}
