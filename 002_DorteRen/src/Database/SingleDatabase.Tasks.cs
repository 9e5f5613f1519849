/*
 * Writes task rows and the rows that hang off a task: per-machine status, content, policies,
 * files, allowed machines and LDAP targets. It does so through the base class's Execute_Param,
 * Execute_Statement and Get_Single_Value_Param helpers. Integer arguments are concatenated into
 * the SQL text, while strings and optional values are bound to positional ? placeholders from a
 * names array and a values array kept in placeholder order. IsOracle picks between two statement
 * shapes: the Oracle form supplies 0 for the key column and, in most methods, wraps date strings
 * in TO_DATE, while the other form omits the key column. AddTask overloads find the new key by
 * querying by name afterwards, and the wider overloads either delegate to narrower ones or fall
 * back by schema version; device IDs are turned into computer keys with GetComputerIdnByDeviceId2
 * before a machine row is written.
 */
using System;

namespace DorteRen.Database
{
  public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
  {
    #region Task Functions
    /// <summary>
    /// Add a new task to the database
    /// </summary>
    /// <returns>
    /// Return the Task IDN of the newly created task or -1 if not possible
    /// </returns>
    public int AddTask(string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType, int iQueryIdn, int iQueryType, int iIsPublic,
      int iUserGroup, int iCommonGroup, int iSkeleton, DateTime dCheck, int iLimitByMac)
    {
      // -1 is the failure result; it is replaced only when the insert reports success and the
      // follow-up lookup runs.
      int iTask = -1;
      string sSQL = "";
      object oSkeleton = null;
      object oCheckpoint = null;
      object oLimitByMac = null;
      // Optional columns stay as null objects unless the argument carries a value: iSkeleton 0
      // leaves oSkeleton null while 3 boxes 3, dCheck equal to DateTime.MinValue leaves the
      // checkpoint null, and iLimitByMac must be greater than NOT_EXIST to be sent.
      if (iSkeleton > 0) oSkeleton = (Int32) iSkeleton;
      if (dCheck > DateTime.MinValue) oCheckpoint = dCheck;
      if (iLimitByMac > NOT_EXIST) oLimitByMac = (Int32) iLimitByMac;
       
      // The Oracle statement names LD_TASK_IDN with a literal 0 and converts each of the four date
      // strings with TO_DATE and the mask 'yyyy-MM-DD HH24:MI:SS', so sNext, sLastMod, sLastStart
      // and sLastEnd must be text with a four-digit year, month, day and a 24-hour time.
      if (IsOracle)
      {      
        sSQL = @"INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
            + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
            + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, "
            + @" USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT, LimitByAllowedMachines)"
            + @" VALUES (0, ?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
            + ", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), "
            + @"TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
            + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
            + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ", "
            + @" " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() + ", ?, ?, ?)";
        // The eight names and eight values line up with the eight ? placeholders in order: name,
        // the four dates, then skeleton, checkpoint and limit-by-machines. A new bound column
        // needs a placeholder and an entry in both arrays at the same position.
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END", "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT", "LimitByAllowedMachines"}, new object[] {sName, sNext, sLastMod, sLastStart, sLastEnd, oSkeleton, oCheckpoint, oLimitByMac}))
        {
          // The insert does not hand back the new key, so it is found by name; MAX returns the
          // highest LD_TASK_IDN among every task called sName, so when an older task already has
          // that name the newest row's key is returned.
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }
      }     
      else
      {        
        // Here LD_TASK_IDN is left out of the column list and the four dates bind as plain ?
        // parameters with no conversion.
        sSQL = @"INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
            + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
            + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, "
            + @" USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT, LimitByAllowedMachines)"
            + @" VALUES (?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
            + @", ?, ?, ?, ?, " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
            + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
            + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ", "
            + @" " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() + ", ?, ?, ?)";        
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END", "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT", "LimitByAllowedMachines"}, new object[] {sName, sNext, sLastMod, sLastStart, sLastEnd, oSkeleton, oCheckpoint, oLimitByMac}))
        {
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }
      }
      // Still -1 when Execute_Param reports failure.
      return iTask;
    }

    /// <summary>
    /// Add a new task to the database
    /// </summary>
    /// <returns>
    /// Return the Task IDN of the newly created task or -1 if not possible
    /// </returns>
    public int AddTask(string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser)
    {
      // Writes only the fourteen columns from TASK_NAME to CONSOLEUSER_IDN; delivery, package,
      // query, group and later columns are not set by this overload.
      int iTask = -1;
      string sSQL = "";

      // In this overload the Oracle branch binds the dates as plain ? without TO_DATE, the only
      // difference from the other branch being the literal 0 for LD_TASK_IDN.
      if (IsOracle)
        sSQL = @"INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
             + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN) "
             + @" VALUES (0, ?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
             + @", ?, ?, ?, ?, " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
             + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ")";
      else
        sSQL = @"INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
             + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN) "
             + @" VALUES (?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
             + @", ?, ?, ?, ?, " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
             + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ")";
      
      // All five bound values are strings, so a string array is passed; the five names follow the
      // five placeholders in order.
      if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END"}, new string[] {sName, sNext, sLastMod, sLastStart, sLastEnd}))
      {
        sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
        iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
      }
      return iTask;
    }

    /// <summary>
    /// Forwards every argument to the bNoDuplicate overload with false, so a task is inserted even
    /// when another task already has the same name.
    /// </summary>
    public int AddTask(string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType, int iQueryIdn, int iQueryType, int iIsPublic,
      int iUserGroup, int iCommonGroup, int iSkeleton, DateTime dCheck, int iLimitByMac, 
      int iReboot, string sRemHash, string sRemName, int iTimet)
    {
      return AddTask(false, sName, iConfigIdn, iStatus, iWake, sNext, sLastMod, sLastStart, sLastEnd, iLastStatus, iDayWeek, iDayMonth, iRetries, iTried,
        iUser, iDeliveryMethodIdn, iPackageIdn, iRescheduleType, iQueryIdn, iQueryType, iIsPublic, iUserGroup, iCommonGroup, iSkeleton, dCheck, iLimitByMac, iReboot, sRemHash, sRemName, iTimet);
    }

    /// <summary>
    /// Creates the task through the thirty-argument overload, then writes sync metadata and the
    /// ALWAYS_RUN, ScopeUser_Idn and GroupTag columns onto whichever key came back.
    /// </summary>
    public int AddTask(bool bNoDuplicate, string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType, int iQueryIdn, int iQueryType, int iIsPublic,
      int iUserGroup, int iCommonGroup, int iSkeleton, DateTime dCheck, int iLimitByMac, 
      int iReboot, string sRemHash, string sRemName, int iTimet,
      string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync, int iAlwaysRun,
      int iScopeUser, string sGroupTag)
    {
      // With bNoDuplicate true and a task of this name already present, iTask is that existing
      // key, so the sync info and column update below are applied to the existing row rather than
      // a new one.
      int iTask = AddTask(bNoDuplicate, sName, iConfigIdn, iStatus, iWake, sNext, sLastMod, sLastStart, sLastEnd, iLastStatus, iDayWeek, iDayMonth, iRetries, iTried,
        iUser, iDeliveryMethodIdn, iPackageIdn, iRescheduleType, iQueryIdn, iQueryType, iIsPublic, iUserGroup, iCommonGroup, iSkeleton, dCheck, iLimitByMac, iReboot, sRemHash, sRemName, iTimet);
      
      // The follow-up writes run only for a key above NOT_EXIST; the UPDATE's result is not
      // checked, and iTask is returned either way.
      if (iTask > NOT_EXIST)
      {
        // Update the sync info
        UpdateSyncInfo("LD_TASK", iTask, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);
        
        // ALWAYS_RUN and ScopeUser_Idn are concatenated integers; only GroupTag is bound, as the
        // single placeholder.
        string sSQL = "UPDATE LD_TASK SET ALWAYS_RUN = " + iAlwaysRun.ToString() + ", ScopeUser_Idn = " + iScopeUser.ToString() + ", GroupTag = ? WHERE " 
                    + " LD_TASK_IDN = " + iTask.ToString();
        Execute_Param(sSQL, "GroupTag", sGroupTag);        
      }
      return iTask;
    }

    /// <summary>
    /// Twenty-one-column insert: adds delivery method, package, reschedule type, query and public
    /// flag to the basic columns but writes no group, skeleton, checkpoint or later columns.
    /// </summary>
    public int AddTask(bool bNoDuplicate, string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType, int iQueryIdn, int iQueryType, int iIsPublic)
    {
      // Stays -1 unless the duplicate check finds the name or the insert and lookup succeed.
      int iTask = -1;
      
      // IMPORTANT NOTE: if Task name already exists, we assume that we are updating it if it NoDuplicate = true
      if (bNoDuplicate)
      {   
        // GetTask yields NOT_EXIST when the name cannot be resolved, so any larger key means the
        // task exists and is returned as is, with no insert and no change to the row.
        iTask = GetTask(sName);
        if (iTask > NOT_EXIST)
          return iTask;
      }
      
      string sSQL = "";
      
      if (IsOracle)
      {
        sSQL = @"INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
                + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
                + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC) "
                + @" VALUES (0, ?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
                + @", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), "
                + @"TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
                + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
                + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ")";
        
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END"}, new string[] {sName, sNext, sLastMod, sLastStart, sLastEnd}))
        {
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }
      }     
      else
      {        
        sSQL = @"INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
                + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
                + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC) "
                + @" VALUES (?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
                + @", ?, ?, ?, ?, " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
                + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
                + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ")";        
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END"}, new string[] {sName, sNext, sLastMod, sLastStart, sLastEnd}))
        {
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }
      }
      return iTask;
    }

    /// <summary>
    /// Widest insert; on top of the first overload's columns it writes the reboot flag, remote
    /// object hash and name, and LAST_RESCHEDULE_TIMET.
    /// </summary>
    public int AddTask(bool bNoDuplicate, string sName, int iConfigIdn, int iStatus, int iWake, 
      string sNext, string sLastMod, string sLastStart, string sLastEnd,
      int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried,
      int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType, int iQueryIdn, int iQueryType, int iIsPublic,
      int iUserGroup, int iCommonGroup, int iSkeleton, DateTime dCheck, int iLimitByMac, 
      int iReboot, string sRemHash, string sRemName, int iTimet)
    {
      int iTask = -1;

      // IMPORTANT NOTE: if Task name already exists, we assume that we are updating it if it NoDuplicate = true
      if (bNoDuplicate)
      {
        // On a miss iTask now holds GetTask's result instead of -1, and that value is what the
        // version check and a failed insert return.
        iTask = GetTask(sName);
        if (iTask > NOT_EXIST)
          return iTask;
      }

      // For a Version below CORE_2005_R1 nothing is inserted and iTask is returned unchanged.
      if (Version < DeviceDPI_Version.CORE_2005_R1)
        return iTask;

      // Validate parameters
      string sSQL = "";
      object oSkeleton = null;
      object oCheckpoint = null;
      object oLimitByMac = null;
      object oReboot = null;
      object oRemHash = null;
      object oRemName = null;
      if (iSkeleton > 0) oSkeleton = (Int32) iSkeleton;
      if (dCheck > DateTime.MinValue) oCheckpoint = dCheck;
      if (iLimitByMac > NOT_EXIST) oLimitByMac = (Int32) iLimitByMac;
      // iReboot follows the same NOT_EXIST rule as iLimitByMac, while the two remote strings
      // become null when they are null or empty, so "" and null bind the same way.
      if (iReboot > NOT_EXIST) oReboot = (Int32) iReboot;
      if (sRemHash != null && sRemHash.Length > 0) oRemHash = sRemHash;
      if (sRemName != null && sRemName.Length > 0) oRemName = sRemName;      
       
      if (IsOracle)
      {      
        // iTimet is concatenated into the text rather than bound, and follows the six trailing
        // placeholders as the last value.
        sSQL = @"INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
            + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
            + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, "
            + @" USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT, LimitByAllowedMachines, "
            + @" TASK_REBOOT_MACHINES, REMOTE_OBJECT_HASH, REMOTE_OBJECT_NAME, LAST_RESCHEDULE_TIMET) "
            + @" VALUES (0, ?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
            + @", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), "
            + @"TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
            + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
            + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ", "
            + @" " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() + ", ?, ?, ?, "
            + @"?, ?, ?, " + iTimet.ToString() + ")";
        // Eleven names and values match the eleven placeholders: name, four dates, then skeleton,
        // checkpoint, limit, reboot, remote hash and remote name.
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END", "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT", "LimitByAllowedMachines", "TASK_REBOOT_MACHINES", "REMOTE_OBJECT_HASH", "REMOTE_OBJECT_NAME"}, 
          new object[] {sName, sNext, sLastMod, sLastStart, sLastEnd, oSkeleton, oCheckpoint, oLimitByMac, oReboot, oRemHash, oRemName}))
        {
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }
      }     
      else
      {        
        sSQL = @"INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, "
            + @" LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, "
            + @" DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, "
            + @" USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT, LimitByAllowedMachines, "
            + @" TASK_REBOOT_MACHINES, REMOTE_OBJECT_HASH, REMOTE_OBJECT_NAME, LAST_RESCHEDULE_TIMET) "
            + @" VALUES (?, " + iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() 
            + @", ?, ?, ?, ?, " + iLastStatus.ToString() + ", " + iDayWeek.ToString() + ", " + iDayMonth.ToString()
            + @", " + iRetries.ToString() + ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() + ", "
            + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ", "
            + @" " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() + ", ?, ?, ?, "
            + @"?, ?, ?, " + iTimet.ToString() + ")";
        if (Execute_Param(sSQL, new string[] {"TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END", "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT", "LimitByAllowedMachines", "TASK_REBOOT_MACHINES", "REMOTE_OBJECT_HASH", "REMOTE_OBJECT_NAME"}, 
          new object[] {sName, sNext, sLastMod, sLastStart, sLastEnd, oSkeleton, oCheckpoint, oLimitByMac, oReboot, oRemHash, oRemName}))
        {
          sSQL = @"SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
          iTask = Convert.ToInt32(Get_Single_Value_Param(sSQL, "TASK_NAME", sName));
        }        
      }
      return iTask;
    }

    /// <summary>
    /// Get a task IDn by it's name
    /// </summary>
    public int GetTask (string sName)
    {
      // Starts as NOT_EXIST so a result that cannot be converted reports the task as absent.
      int iTask = NOT_EXIST;
      string sSQL = @"SELECT LD_TASK_IDN FROM LD_TASK WHERE TASK_NAME = ?";
      string sTaskIdn = Get_Single_Value_Param(sSQL, new string[] {"TASK_NAME"}, new object[] {sName});
      try
      {
        // Convert.ToInt32 throws on an empty or non-numeric string; the catch swallows that and
        // NOT_EXIST is returned.
        iTask = Convert.ToInt32(sTaskIdn);
      }
      catch
      {
        // Error converting to int
      }
      return iTask;
    }

    /// <summary>
    /// Add a task to the database
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>
    public bool AddTaskMachine(int iTaskIdn, string sDeviceId, int iStatus, int iRetCode, int iWoke, string sStatusTime, string sRetCodeMsg, string sCustomMsg,
      int iApmUser, int iSourceType, int iSourceIdn)
    {
      // The device ID is resolved to a computer key first; the overload it calls rejects a key of
      // -1, which then comes back as false with no insert.
      int iComputerIdn = GetComputerIdnByDeviceId2(sDeviceId);
      return AddTaskMachine(iTaskIdn, iComputerIdn, iStatus, iRetCode, iWoke, sStatusTime, sRetCodeMsg, sCustomMsg, iApmUser, iSourceType, iSourceIdn);
    }
    /// <summary>
    /// Add a task to the database
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>    
    public bool AddTaskMachine(int iTaskIdn, int iComputerIdn, int iStatus, int iRetCode, int iWoke, string sStatusTime, string sRetCodeMsg, string sCustomMsg,
      int iApmUser, int iSourceType, int iSourceIdn)
    {
      // -1 is the only key rejected here; any other value, 0 included, goes straight into the
      // insert.
      if (iComputerIdn == -1)
        return false;

      // On Oracle STATUS_TIME is wrapped in TO_DATE with the same mask the task inserts use; the
      // other branch binds it unchanged.
      if (IsOracle)
      {        
        string sSQL = "INSERT INTO LD_TASK_MACHINE(LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE, MAC_WOKE_UP, STATUS_TIME, RETCODE_MESSAGE, CUSTOM_MESSAGE, APM_POLICY_USERS_IDN, SOURCE_TYPE, SOURCE_IDN) VALUES ("
          + iTaskIdn.ToString() + ", " + iComputerIdn.ToString() + ", "
          + iStatus.ToString() + ", " + iRetCode.ToString() + ", " + iWoke.ToString() + ", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), ?, ?, ";
        
        // Empty messages are replaced by null before binding, so an empty string and a missing
        // message bind alike; Length is read directly, so a null message argument throws
        // NullReferenceException here.
        if (sRetCodeMsg.Length == 0) sRetCodeMsg = null;
        if (sCustomMsg.Length == 0) sCustomMsg = null;
        
        // The statement text is finished only after the message checks, which do not touch the
        // text because the messages are bound parameters.
        sSQL = sSQL + iApmUser.ToString() + ", " + iSourceType.ToString() + ", " + iSourceIdn.ToString() + ")";
          
        return Execute_Param(sSQL, new string[] {"STATUS_TIME", "RETCODE_MESSAGE", "CUSTOM_MESSAGE"}, new string[] {sStatusTime, sRetCodeMsg, sCustomMsg});
      }
      else
      {        
        if (sRetCodeMsg.Length == 0) sRetCodeMsg = null;
        if (sCustomMsg.Length == 0) sCustomMsg = null;
        
        string sSQL = "INSERT INTO LD_TASK_MACHINE(LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE, MAC_WOKE_UP, STATUS_TIME, RETCODE_MESSAGE, CUSTOM_MESSAGE, APM_POLICY_USERS_IDN, SOURCE_TYPE, SOURCE_IDN) VALUES ("
          + iTaskIdn.ToString() + ", " + iComputerIdn.ToString() + ", "
          + iStatus.ToString() + ", " + iRetCode.ToString() + ", " + iWoke.ToString() + ", ?, ?, ?, " + iApmUser.ToString() + ", " + iSourceType.ToString() + ", " + iSourceIdn.ToString() + ")";
        
        return Execute_Param(sSQL, new string[] {"STATUS_TIME", "RETCODE_MESSAGE", "CUSTOM_MESSAGE"}, new string[] {sStatusTime, sRetCodeMsg, sCustomMsg});
      }
    }

    /// <summary>
    /// Add a task to the database
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>    
    public bool AddTaskMachine(int iTaskIdn, string sDeviceId, int iStatus, int iRetCode, int iWoke, string sStatusTime, string sRetCodeMsg, string sCustomMsg,
      int iApmUser)
    {
      // Resolves the device ID and passes the key on; the nine-argument overload returns false for
      // -1.
      int iComputerIdn = GetComputerIdnByDeviceId2(sDeviceId);
      return AddTaskMachine(iTaskIdn, iComputerIdn, iStatus, iRetCode, iWoke, sStatusTime, sRetCodeMsg, sCustomMsg, iApmUser);
    }
    /// <summary>
    /// Add a task to the database
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>    
    public bool AddTaskMachine(int iTaskIdn, int iComputerIdn, int iStatus, int iRetCode, int iWoke, string sStatusTime, string sRetCodeMsg, string sCustomMsg,
      int iApmUser)
    {
      if (iComputerIdn == -1)
        return false;

     // From CORE_80 on, the call is forwarded to the eleven-argument overload with SOURCE_TASK as
     // the source type and 0 as the source key; that overload then does the empty-message nulling
     // and the Oracle date conversion itself.
     if (Version >= DeviceDPI_Version.CORE_80)
        return AddTaskMachine(iTaskIdn, iComputerIdn, iStatus, iRetCode, iWoke, sStatusTime, sRetCodeMsg, sCustomMsg, iApmUser, (Int32) SOURCE_TYPE.SOURCE_TASK, 0);
      
      // Only reached below CORE_80; empty messages are nulled the same way as in the
      // eleven-argument overload, and null messages throw on Length.
      if (sRetCodeMsg.Length == 0) sRetCodeMsg = null;
      if (sCustomMsg.Length == 0) sCustomMsg = null;
      
      // Below CORE_80 the source columns are left out, and STATUS_TIME binds without TO_DATE
      // whatever IsOracle says.
      string sSQL = "INSERT INTO LD_TASK_MACHINE(LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE, MAC_WOKE_UP, STATUS_TIME, RETCODE_MESSAGE, CUSTOM_MESSAGE, APM_POLICY_USERS_IDN) VALUES ("
        + iTaskIdn.ToString() + ", " + iComputerIdn.ToString() + ", "
        + iStatus.ToString() + ", " + iRetCode.ToString() + ", " + iWoke.ToString() + ", ?, ?, ?, " + iApmUser.ToString() + ")";
      
      return Execute_Param(sSQL, new string[] {"STATUS_TIME", "RETCODE_MESSAGE", "CUSTOM_MESSAGE"}, new string[] {sStatusTime, sRetCodeMsg, sCustomMsg});
    }

    /// <summary>
    /// Add a task to the database
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>
    public bool AddTaskMachine(int iTaskIdn, string sDeviceId, int iStatus, int iRetCode, int iWoke)
    {
      // Unlike the computer-key overload taking the same five values, this one has no version
      // check and always writes just these five columns.
      int iComputerIdn = GetComputerIdnByDeviceId2(sDeviceId);
      if (iComputerIdn == -1)
        return false;

      string sSQL = "INSERT INTO LD_TASK_MACHINE(LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE, MAC_WOKE_UP) VALUES ("
        + iTaskIdn.ToString() + ", " + iComputerIdn.ToString() + ", "
        + iStatus.ToString() + ", " + iRetCode.ToString() + ", " + iWoke.ToString() + ")";
      
      return Execute_Statement(sSQL);
    }

    /// <summary>
    /// Add a task component for a given task
    /// </summary>
    /// <returns>
    /// Returns true if successfull and false if the Task already exists or the machine is invalid
    /// </returns>
    public bool AddTaskContent(int iTaskIdn, string sType, int iIdn, int iOrder)
    {
      string sSQL = "";
      // On Oracle TaskContent_Idn is given as 0; otherwise it is omitted. Only ContentType is
      // bound, while the task key, content key and order are concatenated.
      if (IsOracle)
        sSQL = @"INSERT INTO TaskContent(TaskContent_Idn, LD_TASK_IDN, ContentType, ContentIdn, ContentOrder) VALUES("
            + @" 0, " + iTaskIdn.ToString() + ", ?, " + iIdn.ToString() + ", " + iOrder.ToString() + ")";
      else
        sSQL = @"INSERT INTO TaskContent(LD_TASK_IDN, ContentType, ContentIdn, ContentOrder) VALUES("
            + @" " + iTaskIdn.ToString() + ", ?, " + iIdn.ToString() + ", " + iOrder.ToString() + ")";
      
      return Execute_Param(sSQL, new string[] {"ContentType"}, new string[] {sType});
    }

    /// <summary>
    /// Add a APM for a given task
    /// </summary>
    public bool AddTaskPolicy(int iTaskIdn, string sName, string sDescription, string sGuid, string sCmdLine, string sFullPath, string sHash, 
      int iType, int iFreq, int iPeriod)
    {
      string sSQL = "";
      // Six strings are bound in the order name, description, guid, command line, full path and
      // hash; APM type, frequency and period are concatenated integers, and Oracle again gets a
      // literal 0 for TaskPolicy_Idn.
      if (IsOracle)
        sSQL = @"INSERT INTO TaskPolicy(TaskPolicy_Idn, LD_TASK_IDN, Name, Description, Guid, LegacyApmCmdLine, FULL_PATH, HASH, "
             + @"APMType, APMFrequency, APMPeriodicPeriod) VALUES(0, " + iTaskIdn.ToString() + ", ?, ?, ?, ?, ?, ?, "
             + iType.ToString() + ", " + iFreq.ToString() + ", " + iPeriod.ToString() + ")";
      else
        sSQL = @"INSERT INTO TaskPolicy(LD_TASK_IDN, Name, Description, Guid, LegacyApmCmdLine, FULL_PATH, HASH, "
             + @"APMType, APMFrequency, APMPeriodicPeriod) VALUES(" + iTaskIdn.ToString() + ", ?, ?, ?, ?, ?, ?, "
             + iType.ToString() + ", " + iFreq.ToString() + ", " + iPeriod.ToString() + ")";
      
      return Execute_Param(sSQL, new string[] {"Name", "Description", "Guid", "LegacyCmdLine", "FULL_PATH", "HASH"}, new string[] {sName, sDescription, sGuid, sCmdLine, sFullPath, sHash});
    }

    public bool AddTaskFiles(int iTaskIdn, string sUri, string sDest, string sHash)
    {      
      // One statement serves both backends here, with no key column and no IsOracle branch.
      string sSQL = @"INSERT INTO TaskFiles(LD_TASK_IDN, SourceUri, DestinationPath, Hash) "
          + @"VALUES(" + iTaskIdn.ToString() + ", ?, ?, ?)";
      
      return Execute_Param(sSQL, new string[] {"SourceUri", "DestinationPath", "Hash"}, new string[] {sUri, sDest, sHash});
    }

    public bool AddTaskAllowedMachines(int iTaskIdn, string sDeviceId)
    {
      // An unresolved device, returned as -1, makes the method return false without writing a row.
      int iComputerIdn = GetComputerIdnByDeviceId2(sDeviceId);
      
      if (iComputerIdn == -1)
        return false;

      string sSQL = "INSERT INTO TaskAllowedMachines(LD_TASK_IDN, COMPUTER_IDN) VALUES (" + iTaskIdn.ToString()
        + ", " + iComputerIdn.ToString() + ")";
      
      return Execute_Statement(sSQL);      
    }

    /// <summary>
    /// Below CORE_70 writes the five status columns directly; from CORE_70 on it calls the
    /// nine-argument overload with an empty status time and messages and APM user 0, whose messages
    /// then become null, and from CORE_80 that overload forwards again to add the source columns.
    /// </summary>
    public bool AddTaskMachine(int iTaskIdn, int iComputerIdn, int iStatus, int iRetCode, int iWoke)
    {
      if (iComputerIdn == -1)
        return false;

      // Validate version
      if (Version >= DeviceDPI_Version.CORE_70)
        return AddTaskMachine(iTaskIdn, iComputerIdn, iStatus, iRetCode, iWoke, "", "", "", 0);

      // Only databases below CORE_70 reach this five-column insert.
      string sSQL = "INSERT INTO LD_TASK_MACHINE(LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE, MAC_WOKE_UP) VALUES ("
        + iTaskIdn.ToString() + ", " + iComputerIdn.ToString() + ", "
        + iStatus.ToString() + ", " + iRetCode.ToString() + ", " + iWoke.ToString() + ")";
      
      return Execute_Statement(sSQL);
    }

    public bool AddLDAPTarget(int iApmUser, int iTask, string sDeviceId)
    {
      // A device that resolves to -1 returns false; otherwise one row links the APM user key, task
      // key and computer key, all concatenated into the text.
      int iComputerIdn = GetComputerIdnByDeviceId2(sDeviceId);
      
      if (iComputerIdn == -1)
        return false;

      string sSQL = @"INSERT INTO LD_LDAP_TARGETS(APM_POLICY_USERS_IDN, LD_TASK_IDN, COMPUTER_IDN) VALUES ( "
        + iApmUser.ToString() + ", " + iTask.ToString() + ", " + iComputerIdn.ToString() + ")";
                   
      return Execute_Statement(sSQL);
    }
    #endregion
  }
}
