-- Schema of the tables the product's jobs use, in PostgreSQL's plainest form (loaded by scripts/db.sh
-- after stubs/OleDb/compat.sql, into schema dbo of database ldms).
-- Names are unquoted, so PostgreSQL folds them to lower case and the product's mixed-case SQL
-- (METAOBJECTS, Computer, [Computer_Idn]) finds them. A table's own id (<Table>_Idn) is a serial:
-- the code inserts without it and reads the new id back with SELECT MAX(...).
-- Strings are citext (stubs/OleDb/compat.sql): they compare, sort and group ignoring case, as with
-- SQL Server's default collation that the product's SQL counts on.
-- Licences stay in force: MP_Activation is created empty, and no Account.Tenant table exists
-- (its presence would make every licence check answer yes).
--
-- One block per part; a helper adds its part's tables at the end in its own marked block.

-- ==================== 002_DorteRen (DorteRen.Database, SolneNix.QuabeRex) ====================

-- Inventory: the managed computers and the child tables the sample metadata points at.
CREATE TABLE Computer (
    Computer_Idn serial PRIMARY KEY,
    DeviceId citext,
    DeviceName citext,
    DisplayName citext,
    Type citext,
    ScanType citext,
    LoginName citext,
    LastUpdInvSvr timestamp,
    HWLastScanDate timestamp,
    SWLastScanDate timestamp
);
CREATE TABLE Operating_System (
    Operating_System_Idn serial PRIMARY KEY,
    Computer_Idn int,
    Name citext,
    Version citext
);
CREATE TABLE NetworkSoftware (
    NetworkSoftware_Idn serial PRIMARY KEY,
    Computer_Idn int
);
CREATE TABLE TCP (
    TCP_Idn serial PRIMARY KEY,
    Computer_Idn int,
    NetworkSoftware_Idn int,
    Address citext,
    SubnetMask citext,
    HostName citext
);

-- Inventory metadata: objects (tree through METAOBJRELATIONS), attributes, and where each
-- attribute of an object is stored (METAOBJATTRRELATIONS.TABLENAME + METAATTRIBUTES.ATTRNAME).
CREATE TABLE METASYSTEMS (
    METASYSTEMS_IDN serial PRIMARY KEY,
    SYSTEM_IDN int,
    MDVERSION citext,
    MDMODIFIED timestamp,
    LASTSLMCOMPLIANCEDATE timestamp
);
CREATE TABLE METAOBJECTS (
    METAOBJECTS_IDN serial PRIMARY KEY,
    OBJECTNAME citext,
    OBJTYPE int,
    INVDATA int,
    RELTBL int,
    TBLRESET int,
    DEF citext, ENU citext, FRA citext, DEU citext, JPN citext,
    CHS citext, PTB citext, ESP citext, CHT citext, RUS citext, KOR citext
);
CREATE TABLE METAOBJRELATIONS (
    METAOBJRELATIONS_IDN serial PRIMARY KEY,
    PARENTREL_IDN int,
    METAOBJECTS_IDN int,
    BITMAP citext
);
CREATE TABLE METAATTRIBUTES (
    METAATTRIBUTES_IDN serial PRIMARY KEY,
    ATTRNAME citext,
    LENGTH int,
    DATATYPE citext,
    DISPLAYMASK citext,
    DEF citext, ENU citext, FRA citext, DEU citext, JPN citext,
    CHS citext, PTB citext, ESP citext, CHT citext, RUS citext, KOR citext
);
CREATE TABLE METAOBJATTRRELATIONS (
    METAOBJATTRRELATIONS_IDN serial PRIMARY KEY,
    METAATTRIBUTES_IDN int,
    METAOBJRELATIONS_IDN int,
    TABLENAME citext,
    PARENTTABLE citext,
    PKEY int,
    DISPORDER int,
    SCAN int,
    ROLLUP int,
    TRACKHIST int,
    IDENTITYATTRIBUTE int,
    RELATIONSHIPTYPE int,
    REQUIREDATTR int,
    UNIQUEATTR int,
    SHOWINSUMMARY int,
    DISPTYPE int,
    ISKEY int,
    FOREIGNRELATIONSHIP_IDN int,
    AM_SECTIONS_IDN int,
    INPUTMASK citext
);
CREATE TABLE UNMODELEDDATA (
    UNMODELEDDATA_IDN serial PRIMARY KEY,
    COMPUTER_IDN int,
    METAOBJATTRRELATIONS_IDN int,
    DATASTRING citext,
    DATAINT int,
    DATADATE timestamp,
    DATABLOB bytea
);

-- Name/value settings (SMTP settings ERP_SMTP*, ...).
CREATE TABLE MP_Configuration (
    Name citext,
    Value citext
);

-- Local product activation: stays empty here (no key file, so nothing is licensed).
CREATE TABLE MP_Activation (
    MP_Activation_Idn serial PRIMARY KEY,
    KeyFile citext,
    ActivationDate timestamp,
    ServerId citext
);

-- The other tables named in the part's SQL (columns as the SQL names them; types from use).
CREATE TABLE ActiveDirectory (
    ActiveDirectory_Idn serial PRIMARY KEY,
    SecureData citext,
    ServicePath citext
);

CREATE TABLE ActiveDirectoryGroup (
    ActiveDirectoryGroup_Idn serial PRIMARY KEY,
    ActiveDirectory_Idn int,
    GroupGuid citext,
    Rights int,
    Type int
);

CREATE TABLE ActiveDirectoryScope (
    ActiveDirectoryScope_Idn serial PRIMARY KEY,
    ActiveDirectoryGroup_Idn int,
    Scope_Idn int
);

CREATE TABLE AgentBehavior (
    AgentBehavior_Idn serial PRIMARY KEY,
    BehaviorType citext,
    BehaviorXML bytea,
    ConsoleUser_Idn int,
    Guid citext,
    LastSavedBy citext,
    LastSavedDate timestamp,
    Name citext,
    Notes citext,
    Revision int,
    SourceCore citext,
    SyncEnabled int
);

CREATE TABLE Alias (
    Alias_Idn serial PRIMARY KEY,
    NewTitle citext,
    NewVendor citext,
    OriginalTitle citext,
    OriginalVendor citext
);

CREATE TABLE AM_STATICLISTS (
    LISTVALUE citext,
    METAOBJATTRRELATIONS_IDN int
);

CREATE TABLE APM_LDAP_SERVER (
    APM_LDAP_SERVER_IDN serial PRIMARY KEY,
    LDAP_PASSWORD citext,
    LDAP_SECURITY int,
    LDAP_SERVER_URL citext,
    LDAP_USERNAME citext
);

CREATE TABLE APM_POL_TG_MACHS (
    APM_TG_POLICIES_IDN int,
    OBJECT_ROOT_IDN int
);

CREATE TABLE APM_POL_TG_USERS (
    APM_POLICY_USERS_IDN int,
    APM_TG_POLICIES_IDN int
);

CREATE TABLE APM_POLICY_CFG (
    APM_POLICY_CFG_IDN serial PRIMARY KEY,
    POLICY_CAT citext,
    POLICY_CMD_LINE citext,
    POLICY_GUID citext,
    POLICY_INFO citext,
    POLICY_NAME citext,
    POLICY_PKG_TYPE int
);

CREATE TABLE APM_POLICY_QUERY (
    APM_POLICY_QUERY_IDN serial PRIMARY KEY,
    LDAP_SERVER_DBID int,
    Name citext,
    QUERYATTR citext,
    QUERYCMD citext,
    QUERYROOT citext,
    QUERY_NAME citext,
    QUERY_TYPE int
);

CREATE TABLE APM_POLICY_STATUS (
    APM_POLICY_STATUS_IDN serial PRIMARY KEY,
    APM_POLICY_CFG_IDN int,
    APM_POLICY_USERS_IDN int,
    OBJECT_ROOT_IDN int,
    POLICY_STATUS int,
    STATUS_DATE timestamp
);

CREATE TABLE APM_POLICY_USERS (
    APM_POLICY_USERS_IDN serial PRIMARY KEY,
    CANONICAL_NAME citext,
    OBJECT_TYPE int,
    USER_NAME citext
);

CREATE TABLE APM_TG_POLICIES (
    APM_TG_POLICIES_IDN serial PRIMARY KEY,
    APM_POLICY_CFG_IDN int,
    CONSOLEUSER_IDN int,
    DEVICE_GROUP_DBID int,
    LDAP_QUERY_DBID int,
    MACH_QUERY_DBID int,
    POLICY_TG_DATE_CREATED timestamp,
    POLICY_TG_FREQUENCY int,
    POLICY_TG_INTERVAL int,
    POLICY_TG_NAME citext,
    POLICY_TG_TYPE int,
    TARGET_TYPE int
);

CREATE TABLE ApmCommandLines (
    ApmCommandLines_Idn serial PRIMARY KEY,
    cmdLine citext,
    cmdLine70 citext,
    cmdLine80 citext,
    cmdLine85 citext,
    cmdLine87 citext,
    LD_TASK_IDN int,
    version citext
);

CREATE TABLE ApmTaskMarshaledData (
    ApmTaskMarshaledData_Idn serial PRIMARY KEY,
    Identifier citext,
    MarshaledData bytea,
    NodeType int,
    OptionalNode int
);

CREATE TABLE ApmTaskObjects (
    ApmTaskObjects_Idn serial PRIMARY KEY,
    ApmTaskMarshaledData_Idn int,
    ApmTaskParentObject_Idn int,
    LD_TASK_IDN int
);

CREATE TABLE ClientConfig (
    ClientConfig_Idn serial PRIMARY KEY,
    DefaultConfig int,
    Name citext,
    OsType int,
    ProductType int,
    Settings bytea
);

CREATE TABLE ConsoleUser (
    ConsoleUser_Idn serial PRIMARY KEY,
    AdRights int,
    Email citext,
    Groups citext,
    LastLogin timestamp,
    Name citext,
    OnFriday int,
    OnMonday int,
    OnSaturday int,
    OnSunday int,
    OnThursday int,
    OnTuesday int,
    OnWednesday int,
    Rights int,
    Scope_Idn int,
    StartHour timestamp,
    StopHour timestamp,
    UserName citext,
    UseTimeFilter int,
    Zoned int
);

CREATE TABLE ConsoleUserGroup (
    ConsoleUserGroup_Idn serial PRIMARY KEY
);

CREATE TABLE ConsoleUserScope (
    ConsoleUserScope_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Scope_Idn int
);

CREATE TABLE CoreConfiguration (
    CoreConfiguration_Idn serial PRIMARY KEY,
    ConfigurationName citext,
    ConfigurationValue citext
);

CREATE TABLE CustomGroup (
    CustomGroup_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Name citext,
    ParentCustomGroup_Idn int,
    Publish int,
    ReadOnly int,
    Type int
);

CREATE TABLE CustomGroupColumnSet (
    CustomGroupColumnSet_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Member_Idn int
);

CREATE TABLE CustomGroupComputer (
    CustomGroupComputer_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Member_Idn int
);

CREATE TABLE CustomGroupConsoleUser (
    CustomGroupConsoleUser_Idn serial PRIMARY KEY
);

CREATE TABLE CustomGroupPermission (
    CustomGroup_Idn int,
    Member_Idn int
);

CREATE TABLE CustomGroupProduct (
    CustomGroupProduct_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Member_Idn int
);

CREATE TABLE CustomGroupQuery (
    CustomGroupQuery_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Member_Idn int
);

CREATE TABLE CustomGroupTypeEnum (
    CustomGroupTypeEnum_Idn serial PRIMARY KEY,
    Name citext,
    Type int
);

CREATE TABLE DA_Manufacturer (
    DA_Manufacturer_Idn serial PRIMARY KEY,
    ManufacturerName citext
);

CREATE TABLE DA_ProductLookup (
    DA_ProductLookup_Idn serial PRIMARY KEY,
    ComplianceType int,
    DA_Manufacturer_Idn int,
    DA_ProductLookupValue_Idn int,
    DA_ProductName_Idn int,
    DA_ProductVersion_Idn int,
    LicCount int
);

CREATE TABLE DA_ProductLookupValue (
    DA_ProductLookupValue_Idn serial PRIMARY KEY,
    Value citext
);

CREATE TABLE DA_ProductName (
    DA_ProductName_Idn serial PRIMARY KEY,
    ProductName citext
);

CREATE TABLE DA_ProductVersion (
    DA_ProductVersion_Idn serial PRIMARY KEY,
    ProductVersion citext
);

CREATE TABLE DashBoardCfg (
    DashBoardCfg_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    FrameID int,
    RptASP citext,
    RptParams citext
);

CREATE TABLE DashBoardWidget (
    DashBoardWidget_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    ReportName citext,
    WidgetColumn int,
    WidgetOrder int
);

CREATE TABLE DeliveryMethod (
    DeliveryMethod_Idn serial PRIMARY KEY,
    AllowCancel int,
    AllowUserDelay int,
    APMFrequency int,
    APMPeriodicPeriod int,
    APMType int,
    BandwidthOptions int,
    ClientDowngrade int,
    ConsoleUser_Idn int,
    CustomMessage citext,
    CustomMessageTimeout int,
    DefaultTimeoutAction int,
    DeferralSnoozeTime timestamp,
    DelayUntilLogin int,
    Description citext,
    DiscoveryMethod int,
    DiscoveryRetries int,
    DiscoveryTimeout int,
    DisplayResultToUser int,
    HideAllFeedback int,
    IsDNSWINSLookupDisabled int,
    IsSubnetBroadcastDisabled int,
    MaxDistThreads int,
    MaximumNumberOfDeferrals int,
    MinDynamicBandwidth int,
    MulticastOptions_Idn int,
    Name citext,
    OnlyDownloadFromPeer int,
    OSDowngrade int,
    PeerPacketDelay int,
    RebootOption int,
    SADPercentage int,
    ShowFullUI int,
    SourcePacketDelay int,
    SubnetBroadcastTimeout int,
    Type int,
    UseCustomMessage int,
    UseDynamicBandwidth int,
    WaitForUserResponse int
);

CREATE TABLE DEVICEGROUPINFO (
    DEVICEGROUPINFO_IDN serial PRIMARY KEY,
    DEVICEGROUPCOMMENT citext,
    DEVICEGROUPINFO_MASK int,
    GROUPID citext,
    GROUPNAME citext
);

CREATE TABLE DistributionTaskLog (
    DistributionTaskLog_Idn serial PRIMARY KEY,
    COMPUTER_IDN int,
    LD_Task_Idn int,
    LogData citext
);

CREATE TABLE DPI_SQL_QUERY (
    QUERY_ID int,
    QUERY_NAME citext,
    QUERY_TEXT citext
);

CREATE TABLE DPIReportList (
    Description citext,
    Options int,
    ReportIdn int,
    ReportName citext,
    ReportTypeIdn int,
    URL citext
);

CREATE TABLE DPIReportType (
    Name citext,
    ReportTypeIdn int
);

CREATE TABLE EventLog_LogCats (
    LogCat int
);

CREATE TABLE EventLog_LogNames (
    LogName citext
);

CREATE TABLE EventLog_LogSources (
    LogSource citext
);

CREATE TABLE FileInfo (
    FileInfo_Idn serial PRIMARY KEY,
    Action int,
    Discovered timestamp,
    FileName citext,
    FileSize int,
    PatchAction int,
    ScanMethod int,
    Title citext,
    UserEdit int,
    Vendor citext,
    Version citext,
    Virtual int
);

CREATE TABLE History (
    MetaObjAttrRelations_Idn int
);

CREATE TABLE KeyValue (
    KeyValue_Idn serial PRIMARY KEY,
    ApplicationName citext,
    ByteValue bytea,
    IntValue int,
    KeyName citext,
    KeyType int,
    StringValue citext,
    TimeStamp timestamp
);

CREATE TABLE KeyValueStringArray (
    KeyValue_Idn int,
    StringValue citext
);

CREATE TABLE LD_LDAP_TARGETS (
    APM_POLICY_USERS_IDN int,
    COMPUTER_IDN int,
    LDAP_SOURCE_IDN int,
    LDAP_SOURCE_TYPE int,
    LD_TASK_IDN int
);

CREATE TABLE LD_MESSAGE (
    LD_MESSAGE_IDN serial PRIMARY KEY,
    MAC_RETCODE int,
    MESSAGE citext
);

CREATE TABLE LD_SCHEDULE_EXE (
    LD_SCHEDULE_EXE_IDN serial PRIMARY KEY,
    EXE_CLSID citext,
    EXE_NAME citext,
    EXE_UNC citext,
    IGSCLIENT_ASSEMBLY citext,
    IGSCLIENT_CLASS citext,
    IGSSERVER_ASSEMBLY citext,
    IGSSERVER_CLASS citext,
    STHClientAssembly citext,
    STHClientClass citext,
    STHServerClassId citext
);

CREATE TABLE LD_TASK (
    LD_TASK_IDN serial PRIMARY KEY,
    ALWAYS_RUN int,
    COMMON_CUSTOMGROUP_IDN int,
    CONSOLEUSER_IDN int,
    DAY_MONTH_FLAGS int,
    DAY_WEEK_FLAGS int,
    DELIVERYMETHOD_IDN int,
    GroupTag citext,
    ISPUBLIC int,
    LAST_END timestamp,
    LAST_MODIFIED timestamp,
    LAST_RESCHEDULE_TIMET int,
    LAST_START timestamp,
    LAST_STATUS int,
    LD_TASK_CONFIG_IDN int,
    LimitByAllowedMachines int,
    MAX_RETRIES int,
    Name citext,
    NEXT_START timestamp,
    PACKAGE_IDN int,
    PROCESSING_CHECKPOINT int,
    QUERY_IDN int,
    QUERY_TYPE int,
    REMOTE_OBJECT_HASH citext,
    REMOTE_OBJECT_NAME citext,
    RESCHEDULE_TYPE int,
    ScopeUser_Idn int,
    SKELETON_COMPLETE int,
    TASK_NAME citext,
    TASK_REBOOT_MACHINES int,
    TASK_STATUS int,
    TASK_WAKE_MACHINES int,
    TIMES_TRIED int,
    USER_CUSTOMGROUP_IDN int
);

CREATE TABLE LD_TASK_CONFIG (
    LD_TASK_CONFIG_IDN serial PRIMARY KEY,
    CFG_NAME citext,
    CFG_PARAMS bytea,
    LD_SCHEDULE_EXE_IDN int
);

CREATE TABLE LD_TASK_MACHINE (
    APM_POLICY_USERS_IDN int,
    COMPUTER_IDN int,
    CUSTOM_MESSAGE citext,
    LD_TASK_IDN int,
    MAC_RETCODE int,
    MAC_STATUS int,
    MAC_WOKE_UP int,
    RETCODE_MESSAGE citext,
    SOURCE_IDN int,
    SOURCE_TYPE int,
    STATUS_TIME timestamp
);

CREATE TABLE LD_TASK_SMTP (
    LD_TASK_SMTP_IDN serial PRIMARY KEY,
    AuthenticationProtocol int,
    Host citext,
    LD_TASK_IDN int,
    Password citext,
    Port int,
    ReplyEmail citext,
    SendUsing int,
    UserName citext,
    UseSsl int
);

CREATE TABLE LD_TASK_USER (
    CONSOLEUSER_IDN int,
    LD_TASK_IDN int
);

CREATE TABLE LDRight (
    LDRight_Idn serial PRIMARY KEY,
    Id int
);

CREATE TABLE LDTaskCoreState (
    LDTaskCoreState_Idn serial PRIMARY KEY,
    Description citext,
    LastHashClearTime timestamp
);

CREATE TABLE METABLOCKED (
    METABLOCKED_IDN serial PRIMARY KEY
);

CREATE TABLE METAEQUIVALENTS (
    METAEQUIVALENTS_IDN serial PRIMARY KEY,
    EQUIVFQA citext,
    INPUTFQA citext
);

CREATE TABLE MobileDeviceAttributes (
    Computer_Idn int
);

CREATE TABLE MP_AC_Devices (
    MP_AC_Devices_Idn serial PRIMARY KEY,
    DeviceName citext
);

CREATE TABLE MP_AC_Groups_MemsCS (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_AC_Groups_MemsDev (
    MP_AC_Devices_Idn int,
    MP_AddOn_Groups_Idn int
);

CREATE TABLE MP_AC_Groups_MemsOID (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_AC_Groups_MemsQuery (
    MP_AC_Groups_MemsQuery_Idn serial PRIMARY KEY,
    MP_AddOn_Groups_Idn int,
    MP_Query_Idn int
);

CREATE TABLE MP_AC_Groups_MemsWMI (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_AddOn_Config (
    MP_AddOn_Config_Idn serial PRIMARY KEY,
    Active int,
    Config citext,
    Description citext,
    MP_AddOn_Types_Idn int,
    Name citext,
    Product citext,
    RunOrder int,
    SystemConfig int,
    Product_Idn int
);

CREATE TABLE MP_AddOn_Config_Reload (
    LastUpdate timestamp
);

CREATE TABLE MP_AddOn_Groups (
    MP_AddOn_Groups_Idn serial PRIMARY KEY,
    GroupName citext,
    IsDisabled int,
    MP_AddOn_Types_Idn int,
    ParentMP_AddOn_Groups_Idn int,
    Product_Idn int,
    SystemGroup int,
    ObjectType int,
    GroupRunOrder int
);

CREATE TABLE MP_AddOn_Groups_Exec (
    MP_AddOn_Groups_Exec_Idn serial PRIMARY KEY,
    Computer_Idn int,
    MP_AddOn_Groups_Idn int,
    PriorGroups citext
);

CREATE TABLE MP_AddOn_Groups_Members (
    MP_AddOn_Groups_Members_Idn serial PRIMARY KEY,
    MP_AddOn_Groups_Idn int,
    MP_AddOn_Config_Idn int
);

CREATE TABLE MP_AddOn_Log (
    EntryDate timestamp,
    LogCount int,
    Message citext,
    Module citext,
    Product citext
);

CREATE TABLE MP_AddOn_Scheduled (
    MP_AddOn_Scheduled_Idn serial PRIMARY KEY,
    MP_AddOn_Config_Idn int,
    TASK_NAME citext
);

CREATE TABLE MP_Addon_Targets (
    MP_Addon_Targets_Idn serial PRIMARY KEY,
    DBOnly int,
    MP_AddOn_Config_Idn int,
    Object_Idn int,
    Type int
);

CREATE TABLE MP_AddOn_Types (
    MP_AddOn_Types_Idn serial PRIMARY KEY,
    Class citext,
    Dll citext,
    Icon citext,
    Name citext,
    Params citext
);

CREATE TABLE MP_Addresses_Groups (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_Application (
    FK_Parent_GUID citext,
    GUID citext
);

CREATE TABLE MP_Barcode_History (
    Computer_Idn int,
    DateChanged timestamp
);

CREATE TABLE MP_BU_Fields (
    MP_BU_Fields_Idn serial PRIMARY KEY,
    FieldName citext,
    MP_BU_OrgType_Idn int,
    MP_BU_Type int
);

CREATE TABLE MP_BU_Levels (
    MP_BU_Levels_Idn serial PRIMARY KEY,
    LevelA int,
    LevelName citext,
    MP_BU_OrgType_Idn int
);

CREATE TABLE MP_BU_Map_Values (
    MP_BU_Map_Values_Idn serial PRIMARY KEY,
    BU_Maps_Idn int,
    MP_BU_Maps_Idn int,
    Value citext
);

CREATE TABLE MP_BU_Maps (
    MP_BU_Maps_Idn serial PRIMARY KEY,
    BUName citext,
    Imported int,
    LastImported timestamp,
    MP_BU_Levels_Idn int,
    MP_BU_OrgType_Idn int,
    Parent_Idn int
);

CREATE TABLE MP_BU_OrgType (
    MP_BU_OrgType_Idn serial PRIMARY KEY,
    TypeName citext
);

CREATE TABLE MP_ConsoleExtender (
    MP_ConsoleExtender_Idn serial PRIMARY KEY,
    CmdLine citext,
    DisplayName citext,
    DisplayOrder int,
    EnabledAction int,
    Executable citext,
    GroupName citext,
    Product citext,
    QueryString citext,
    Separator citext
);

CREATE TABLE MP_EXEC_MACHINE (
    CBAStatus int,
    CommandText citext,
    DeviceID citext,
    DeviceName citext,
    Duration int,
    EndDate timestamp,
    ExecScript_Idn int,
    ExitCode int,
    StartDate timestamp
);

CREATE TABLE MP_IEAttrs (
    MP_IEAttrs_Idn serial PRIMARY KEY,
    Attribute citext,
    SourceColumn citext,
    SourceTable citext,
    TableName citext
);

CREATE TABLE MP_IncExc (
    Description citext,
    IEAttrsIdn1 int,
    IEAttrsIdn2 int,
    IncExcIdn int,
    IncName citext
);

CREATE TABLE MP_ProductCost (
    MP_ProductCost_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    DaysNotUsedLimit int,
    InternalCost numeric(19,4),
    LeaseDuration int,
    LeaseUnit int,
    Price numeric(19,4),
    Product_Idn int,
    UseAlternativePrice int
);

CREATE TABLE MP_ProductLookup (
    ComplianceType int,
    LicCount int,
    Product_Idn int,
    Value citext
);

CREATE TABLE MP_Query (
    MP_Query_Idn serial PRIMARY KEY,
    Name citext,
    QueryString citext
);

CREATE TABLE MP_Report (
    MP_Report_Idn serial PRIMARY KEY,
    Data citext,
    Description citext,
    GUID citext,
    Name citext,
    Product citext,
    SampleUrl citext,
    SubGroup citext,
    Summary citext,
    Type int,
    URL citext
);

CREATE TABLE MP_ReportMain_Members (
    MP_AddOn_Groups_Idn int,
    MP_Report_Idn int
);

CREATE TABLE MP_Reports_Members (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_ROI (
    MP_ROI_Idn serial PRIMARY KEY,
    CFG_NAME citext,
    PkgType int,
    TIME2CREATE int,
    TIME2INSTALL int
);

CREATE TABLE MP_SC_Configuration (
    MP_SC_Configuration_Idn serial PRIMARY KEY,
    Name citext,
    Value citext
);

CREATE TABLE MP_Sched_Log (
    LastStatus citext,
    MAC_RETCODE int,
    MAC_STATUS int
);

CREATE TABLE MP_SCRIPT_EXEC (
    Done int,
    EndDate timestamp,
    ExecScript_Idn int,
    Failed int,
    MP_SCRIPTNAME_Idn int,
    StartDate timestamp,
    Status int,
    Unknown int
);

CREATE TABLE MP_SCRIPT_PRODUCT (
    MP_Script_Product_Idn serial PRIMARY KEY,
    MP_SCRIPTNAME_Idn int,
    Product_Idn int
);

CREATE TABLE MP_SCRIPTNAME (
    MP_SCRIPTNAME_Idn serial PRIMARY KEY,
    PackageType int,
    ScriptName citext
);

CREATE TABLE MP_ScriptProduct (
    MP_SCRIPTNAME_Idn int,
    MP_Script_Product_Idn int,
    Product_Idn int
);

CREATE TABLE MP_SNMP_Config_Groups (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_SNMP_Config_OIDGr (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_SNMP_Config_WMIGr (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_SoftwareApproved (
    SoftwareProduct citext
);

CREATE TABLE MP_Tokens (
    MP_Tokens_Idn serial PRIMARY KEY,
    Title citext,
    TName citext,
    Value citext
);

CREATE TABLE MP_UDDConfig (
    MP_UDDConfig_Idn serial PRIMARY KEY,
    AdvancedName citext,
    ClientConfig_Idn int,
    ConfigType int,
    Name citext,
    QueryString citext
);

CREATE TABLE MP_UDDEnabled (
    MP_UDDEnabled_Idn serial PRIMARY KEY,
    LD_TASK_CONFIG_IDN int
);

CREATE TABLE MP_UDDExcluded (
    MP_UDDExcluded_Idn serial PRIMARY KEY,
    ExcValue citext
);

CREATE TABLE MP_ViewState (
    LastAccessed timestamp,
    Value bytea,
    ViewStateId citext
);

CREATE TABLE MulticastOptions (
    MulticastOptions_Idn serial PRIMARY KEY,
    DaysInCache int,
    DomainDiscovery int,
    FailedMachineLimit int,
    LocalMaxSleep int,
    LocalMinSleep int,
    MaxThreads int,
    MCRepWOL int,
    RepDaysInCache int,
    WANMaxSleep int,
    WANMinSleep int,
    WOLSleep int
);

CREATE TABLE OSDSettings (
    OSDSettings_Idn serial PRIMARY KEY,
    Script_Idn int,
    Settings citext
);

CREATE TABLE PACKAGE (
    PACKAGE_IDN serial PRIMARY KEY,
    BACKGROUND int,
    COMMAND_LINE citext,
    CONSOLEUSER_IDN int,
    DESCRIPTION citext,
    DesktopShortcut int,
    EnableVirtualAppShortcuts int,
    HEAL_OPTIONS int,
    INSTALL int,
    IsCyviviaVirtualApp2 int,
    LegacyApmCmdLine citext,
    LegacyApmGuid citext,
    LegacyApmName citext,
    Name citext,
    PACKAGE_FILES_HASH_IDN int,
    PACKAGE_GUID citext,
    PRE_REQ_QUERY_IDN int,
    ReturnCodeTemplate_Idn int,
    RunAs int,
    RunMSIExecDirectly int,
    ShortcutName citext,
    ShortcutPath citext,
    TYPE int,
    Uninstall_IDN int
);

CREATE TABLE PACKAGE_DETECTION (
    ITEM_ORDER int,
    NAME citext,
    PACKAGE_IDN int,
    VALUE citext
);

CREATE TABLE PACKAGE_FILES (
    PACKAGE_FILES_IDN serial PRIMARY KEY,
    COMMAND_LINE citext,
    FLAGS int,
    PACKAGE_FILES_HASH_IDN int,
    PACKAGE_IDN int
);

CREATE TABLE PACKAGE_FILES_HASH (
    PACKAGE_FILES_HASH_IDN serial PRIMARY KEY,
    FILE_SIZE int,
    FULL_PATH citext,
    HASH citext
);

CREATE TABLE PACKAGE_RELATIONSHIPS (
    PACKAGE_RELATIONSHIPS_IDN serial PRIMARY KEY,
    PACKAGE_IDN int,
    RELATIONSHIP_IDN int,
    TYPE int
);

CREATE TABLE PACKAGE_RPM_DEPENDENCIES (
    PACKAGE_RPM_DEPENDENCIES_IDN serial PRIMARY KEY,
    LibraryName citext,
    LibraryToken citext,
    LibraryType citext,
    LibraryVersion citext,
    PACKAGE_RPM_INFO_IDN int
);

CREATE TABLE PACKAGE_RPM_INFO (
    PACKAGE_RPM_INFO_IDN serial PRIMARY KEY,
    HashCode citext,
    RPMName citext
);

CREATE TABLE PACKAGE_RPM_LIB_EX (
    PACKAGE_RPM_LIB_EX_IDN serial PRIMARY KEY,
    LibraryName citext
);

CREATE TABLE Permission (
    Permission_Idn serial PRIMARY KEY,
    PermissionDefinition_Idn int
);

CREATE TABLE PermissionDefinition (
    PermissionDefinition_Idn serial PRIMARY KEY,
    Id int,
    Name citext,
    PermissionGroup_Idn int
);

CREATE TABLE PermissionDefinitionRight (
    PermissionDefinitionRight_Idn serial PRIMARY KEY,
    LDRight_Idn int,
    PermissionDefinition_Idn int
);

CREATE TABLE PermissionGroup (
    PermissionGroup_Idn serial PRIMARY KEY,
    Id int,
    Name citext
);

CREATE TABLE PermissionRight (
    PermissionRight_Idn serial PRIMARY KEY,
    LDRight_Idn int,
    Permission_Idn int
);

CREATE TABLE PreferredServer (
    PreferredServer_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Credentials citext,
    Description citext,
    HttpTestUri citext,
    ServerName citext,
    TestingOptions int
);

CREATE TABLE PreferredServerIPLimit (
    PreferredServerIPLimit_Idn serial PRIMARY KEY,
    EndingIPAddress citext,
    PreferredServer_Idn int,
    StartingIPAddress citext
);

CREATE TABLE Product (
    Product_Idn serial PRIMARY KEY,
    Action int,
    DADefined int,
    DataSourceType int,
    Discovered timestamp,
    EsidSuiteName citext,
    FileMatching int,
    Ignore int,
    LDMSProduct int,
    LicenseSuite_Idn int,
    MainExe citext,
    Manufacturer_Idn int,
    OriginalID citext,
    Orig_Manufacturer_Idn int,
    OS citext,
    ProductGroup_Idn int,
    ProductGUID citext,
    ProductName citext,
    Publisher citext,
    QueryIdn int,
    Title citext,
    Version citext,
    VersionBuild int,
    VersionMaint int,
    VersionMajor int,
    VersionMinor int
);

CREATE TABLE ProductComputer (
    ProductComputer_Idn serial PRIMARY KEY,
    Computer_Idn int,
    Product_Idn int,
    Verify int
);

CREATE TABLE ProductDowngrade (
    ProductDowngrade_Idn serial PRIMARY KEY,
    Position int,
    Product_Idn int
);

CREATE TABLE ProductFile (
    ProductFile_Idn serial PRIMARY KEY,
    FileInfo_Idn int,
    Include int,
    IsMainExe int,
    Product_Idn int
);

CREATE TABLE ProductGroup (
    ProductGroup_Idn serial PRIMARY KEY,
    Title citext,
    Product_Idn int
);

CREATE TABLE ProductGroupScope (
    ProductGroupScope_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Scope_Idn int
);

CREATE TABLE ProductHash (
    ProductHash_Idn serial PRIMARY KEY,
    ProductHash citext,
    Product_Idn int
);

CREATE TABLE ProductLicense (
    ProductLicense_Idn serial PRIMARY KEY,
    LicenseNumber citext,
    Location citext,
    Note citext,
    OrderNumber citext,
    Owner citext,
    ProductLicenseType int,
    PurchaseDate timestamp,
    Quantity int,
    Reseller citext,
    SerialNumber citext,
    UnitPrice numeric(19,4),
    Product_Idn int,
    CustomGroupProduct_Idn int
);

CREATE TABLE Query (
    Query_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Filter citext,
    Name citext,
    QuerySQL citext,
    QueryType int
);

CREATE TABLE QueryFields (
    QueryFields_Idn serial PRIMARY KEY,
    BNFFields citext,
    DispName citext,
    Qualifier citext,
    Query_Idn int
);

CREATE TABLE QueryGroup (
    QueryGroup_Idn serial PRIMARY KEY,
    Name citext,
    Parent_Idn int
);

CREATE TABLE QueryGroupMember (
    QueryGroupMember_Idn serial PRIMARY KEY,
    Foreign_Idn int,
    QueryGroup_Idn int
);

CREATE TABLE QuerySort (
    QuerySort_Idn serial PRIMARY KEY,
    BNFSort citext,
    Query_Idn int
);

CREATE TABLE QueryTypeEnum (
    QueryTypeEnum_Idn serial PRIMARY KEY,
    Name citext,
    QueryType int
);

CREATE TABLE Report (
    Report_Idn serial PRIMARY KEY,
    ChartField citext,
    ChartType int,
    ConsoleUser_Idn int,
    Description citext,
    DialogRef citext,
    IsCanned int,
    Layout citext,
    Name citext,
    Query_Idn int,
    ReportTemplateType int,
    RPTBlob bytea,
    Title citext,
    Type int
);

CREATE TABLE ReportTemplate (
    ReportTemplate_Idn serial PRIMARY KEY,
    Description citext,
    Template bytea,
    Title citext
);

CREATE TABLE ScheduledQueries (
    ScheduledQueries_Idn serial PRIMARY KEY,
    LD_TASK_IDN int,
    Query_Idn int,
    Query_Type int
);

CREATE TABLE Scope (
    Scope_Idn serial PRIMARY KEY,
    BNF citext,
    Description citext,
    Directory_Idn int,
    LastResolution timestamp,
    Name citext,
    ParentScope_Idn int,
    ScopeType int
);

CREATE TABLE ScopeComputer (
    Computer_Idn int,
    Scope_Idn int
);

CREATE TABLE Script (
    Script_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Description citext,
    FileName citext,
    IsMBCSScript int,
    Private int,
    ScriptType int
);

CREATE TABLE SLM_ActiveDirectory (
    SLM_ActiveDirectory_Idn serial PRIMARY KEY,
    SecureData citext,
    ServicePath citext
);

CREATE TABLE SLM_ADGROUPDENIED (
    SLM_ADGROUPDENIED_Idn serial PRIMARY KEY,
    ADGROUPGUID citext,
    PRODUCT_Idn int
);

CREATE TABLE SLM_ADGROUPSDENIEDFILE (
    SLM_ADGROUPSDENIEDFILE_Idn serial PRIMARY KEY,
    ADGROUPGUID citext
);

CREATE TABLE SLM_ADMemberof (
    SLM_ADMemberof_Idn serial PRIMARY KEY,
    MemberOfDistinguishedName citext,
    MySelf_Idn int
);

CREATE TABLE SLM_ADObject (
    SLM_ADObject_Idn serial PRIMARY KEY,
    ClassType int,
    DistinguishedName citext,
    GroupType int,
    IsBuiltinDomain int,
    IsComputer int,
    IsContainer int,
    IsDomainDNS int,
    IsGroup int,
    IsOU int,
    IsSecurityGroup int,
    Name citext,
    ObjectGUID citext,
    ObjPath citext,
    ParentDistinguishedName citext
);

CREATE TABLE SLM_APPDENIEDBYADGROUP (
    SLM_APPDENIEDBYADGROUP_Idn serial PRIMARY KEY,
    PRODUCT_Idn int
);

CREATE TABLE SLM_APPDENIEDBYLDGROUP (
    SLM_APPDENIEDBYLDGROUP_Idn serial PRIMARY KEY,
    PRODUCT_Idn int
);

CREATE TABLE SLM_DENIEDFILESBYADGROUP (
    SLM_DENIEDFILESBYADGROUP_Idn serial PRIMARY KEY,
    ADGROUPGUID citext,
    FileInfo_Idn int
);

CREATE TABLE SLM_DENIEDFILESBYLDGROUP (
    SLM_DENIEDFILESBYLDGROUP_Idn serial PRIMARY KEY,
    FileInfo_Idn int,
    LDGROUPGUID citext
);

CREATE TABLE SLM_LDGROUPDENIED (
    SLM_LDGROUPDENIED_Idn serial PRIMARY KEY,
    LDGROUPID int,
    PRODUCT_Idn int
);

CREATE TABLE SLM_LDGROUPSDENIEDFILE (
    SLM_LDGROUPSDENIEDFILE_Idn serial PRIMARY KEY,
    LDGROUPID int
);

CREATE TABLE SLM_LicenseGroupingREF (
    SLM_LicenseGroupingREF_IDN serial PRIMARY KEY,
    CustomGroup_Idn int,
    SoftwareLicense_Idn int
);

CREATE TABLE SLM_LicenseProductREF (
    SLM_LicenseProductREF_Idn serial PRIMARY KEY,
    ProductOrder int,
    Product_Idn int,
    SLM_SoftwareLicense_Idn int
);

CREATE TABLE SLM_LicenseUpgradeREF (
    SLM_LicenseUpgradeREF_Idn serial PRIMARY KEY,
    OriginalLicense_Idn int,
    QuantityUsed int,
    UpgradeLicense_Idn int
);

CREATE TABLE SLM_Manufacturer (
    SLM_Manufacturer_Idn serial PRIMARY KEY,
    Name citext
);

CREATE TABLE SLM_ManufacturerMap (
    OriginalManufacturerIdn int
);

CREATE TABLE SLM_ProductGroupingREF (
    SLM_ProductGroupingREF_IDN serial PRIMARY KEY,
    CustomGroup_Idn int,
    Product_Idn int
);

CREATE TABLE SLM_SoftwareLicense (
    SLM_SoftwareLicense_Idn serial PRIMARY KEY,
    ComputerGroup_Idn int,
    LiceConsumpMode int,
    Name citext,
    PriProdAssociation int,
    PriProdAssoName citext,
    PurchaseQuantity int,
    Quantity int,
    ShipAddr1 citext,
    SoftwareLicenseType int
);

CREATE TABLE TaskAllowedMachines (
    COMPUTER_IDN int,
    LD_TASK_IDN int
);

CREATE TABLE TaskBnfMacros (
    BnfMacros citext,
    LD_TASK_IDN int
);

CREATE TABLE TaskContent (
    TaskContent_Idn serial PRIMARY KEY,
    ContentIdn int,
    ContentOrder int,
    ContentType int,
    LD_TASK_IDN int
);

CREATE TABLE TaskFiles (
    DestinationPath citext,
    Hash citext,
    LD_TASK_IDN int,
    SourceUri citext
);

CREATE TABLE TaskPolicy (
    TaskPolicy_Idn serial PRIMARY KEY,
    APMFrequency int,
    APMPeriodicPeriod int,
    APMType int,
    Description citext,
    FULL_PATH citext,
    Guid citext,
    HASH citext,
    LD_TASK_IDN int,
    LegacyApmCmdLine citext,
    Name citext
);

CREATE TABLE TrustedCerts (
    TrustedCerts_Idn serial PRIMARY KEY,
    CertKey citext,
    Computer citext,
    Computer_Idn int,
    Created timestamp,
    Hash citext,
    Organization citext
);

CREATE TABLE UNMANAGEDNODES (
    UNMANAGEDNODES_IDN serial PRIMARY KEY,
    AMT int,
    AMTGuid citext,
    ARPDISCOVERED int,
    CBAPRESENT int,
    CMMGUID citext,
    CMMSLIMPORT int,
    CMMSNMPPORT int,
    CURRENTUSER citext,
    DEVICEGROUPINFO_IDN int,
    ENCRYPTIONLEVEL int,
    FIRSTSCANTIME timestamp,
    IPADDRESS citext,
    IPMIGUID citext,
    LASTSCANTIME timestamp,
    MANUFACTURER citext,
    MOVE_STATUS int,
    NODENAME citext,
    NUMBEROFSCAN int,
    OSNAME citext,
    PHYSADDRESS citext,
    SIGNALSTRENGTH int,
    SUBNETMASK citext,
    VIRTUALHOST int,
    WAPDISCOVERED int,
    WAPEXCEPTION int,
    WORKFLOWSTATUSID int,
    WORKGROUP citext,
    XDDEXCEPTION int
);

CREATE TABLE Vulnerability (
    Vulnerability_Idn serial PRIMARY KEY,
    Alert int,
    AutoFix int,
    Compliance int,
    Vul_ID citext
);

-- History rows are per computer (SingleAttribute writes Computer_Idn, ChangeDate, ...; DeleteComputer clears them).
ALTER TABLE History ADD COLUMN IF NOT EXISTS Computer_Idn int;
ALTER TABLE History ADD COLUMN IF NOT EXISTS ChangeDate timestamp;
-- Add-on rules may be restricted to the active context (AddonDatabase.AddConfig/UpdateConfig/GetConfig).
ALTER TABLE MP_AddOn_Config ADD COLUMN IF NOT EXISTS RestrictActiveCtxOption int DEFAULT 0;
-- Console users inherit the scopes of their console-user groups (SingleDatabase.GetScopesForUser).
ALTER TABLE ConsoleUserGroup ADD COLUMN IF NOT EXISTS Group_Idn int;
ALTER TABLE ConsoleUserGroup ADD COLUMN IF NOT EXISTS User_Idn int;
-- ==================== end of 002_DorteRen ====================

-- ===== Part 005 (patch-campaign automation) and the suite classes it calls: begin =====
-- Common columns of the suite's stored objects: Name, Guid, ConsoleUser_Idn (owner), LastSavedBy,
-- LastSavedDate, Revision. Flags are smallint (0/1).
-- Core tables made by the blocks above get the columns used here.
ALTER TABLE Computer ADD COLUMN IF NOT EXISTS QualifiedUser citext;
ALTER TABLE Operating_System ADD COLUMN IF NOT EXISTS OSType citext;
ALTER TABLE LD_TASK ADD COLUMN IF NOT EXISTS Name citext, ADD COLUMN IF NOT EXISTS Guid citext,
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy citext,
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS TaskType int DEFAULT 0, ADD COLUMN IF NOT EXISTS UI int DEFAULT 0, ADD COLUMN IF NOT EXISTS consoleuserid int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ScopeUser_Idn int DEFAULT 0, ADD COLUMN IF NOT EXISTS userGroupId int DEFAULT 0, ADD COLUMN IF NOT EXISTS packageid int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Overrides citext, ADD COLUMN IF NOT EXISTS ClientPolicyXml citext;
ALTER TABLE LD_TASK_MACHINE ADD COLUMN IF NOT EXISTS MAC_RETCODE int;
ALTER TABLE PACKAGE ADD COLUMN IF NOT EXISTS Name citext, ADD COLUMN IF NOT EXISTS Guid citext,
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy citext,
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Type int DEFAULT 0, ADD COLUMN IF NOT EXISTS EnableVirtualAppShortcuts int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS IsCyviviaVirtualApp2 int DEFAULT 0, ADD COLUMN IF NOT EXISTS EnableLoggedOffUserInstall int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS PrimaryFile citext;
ALTER TABLE Vulnerability ADD COLUMN IF NOT EXISTS Name citext, ADD COLUMN IF NOT EXISTS Guid citext,
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy citext,
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Type int DEFAULT 0, ADD COLUMN IF NOT EXISTS Status int DEFAULT 0, ADD COLUMN IF NOT EXISTS Severity int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Platform citext, ADD COLUMN IF NOT EXISTS Category citext, ADD COLUMN IF NOT EXISTS PublishDate timestamp,
  ADD COLUMN IF NOT EXISTS AutoFix int DEFAULT 0, ADD COLUMN IF NOT EXISTS AutofixScopes citext;

-- Reboot state and scan time the agent reports (the core table named after the agent).
CREATE TABLE CyviVia (Computer_Idn int, RebootNeeded smallint DEFAULT 0, FileDate timestamp);
CREATE TABLE LDAP_QUERY (LDAP_QUERY_IDN serial PRIMARY KEY, LDAP_PATH citext, FILTER citext);

-- Task groups and the task targets besides computers (LD_TASK_MACHINE.MAC_RETCODE: 1001 waiting, 0 done, 1002 download failed).
CREATE TABLE LD_TASK_GROUP (LD_TASK_GROUP_IDN serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0, parentID int DEFAULT 0);
CREATE TABLE LD_TASK_LDAP (LD_TASK_IDN int NOT NULL, APM_POLICY_USERS_IDN int NOT NULL);
CREATE TABLE LD_TASK_QUERY (LD_TASK_IDN int NOT NULL, QUERY_TYPE int, QUERY_IDN int);
CREATE TABLE Targets (Targets_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0, Items citext);

-- Patch content: vulnerabilities/bulletins (Type 1 = bulletin; Status 1 subscribed, 2 scanning), their
-- patches, custom groups of them, filters, what agents' scans still detect, application reports, settings.
CREATE TABLE Patch (Patch_Idn serial PRIMARY KEY, Vulnerability_Idn int, Name citext);
CREATE TABLE CustomGroupVulnerability (CustomGroup_Idn int, Member_Idn int);
CREATE TABLE FilterDefinition (FilterDefinition_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  IsPatchCampaignFilter smallint DEFAULT 0, MinimumSeverity int DEFAULT 0, Platform citext, Category citext);
CREATE TABLE DetectedVulnerability (Computer_Idn int, Vulnerability_Idn int);
CREATE TABLE AppMonReport (Computer_Idn int, Vul_ID citext, GoodReports int DEFAULT 0, BadReports int DEFAULT 0, FirstReportDate timestamp, LastReportDate timestamp);
CREATE TABLE PatchSettings (Name citext PRIMARY KEY, Value citext);

-- Patch automation: templates, campaigns, steps, their computers and vulnerabilities, alerts, queued commands.
CREATE TABLE PatchCampaignTemplate (PatchCampaignTemplate_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  State int DEFAULT 0, FilterDefinition_Idn int DEFAULT 0, Configuration citext);
CREATE TABLE PatchCampaign (PatchCampaign_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  State int DEFAULT 0, StartDate timestamp, EndDate timestamp, PatchCampaignTemplate_Idn int, RepairTaskGroup_Idn int, Configuration citext);
CREATE TABLE PatchCampaignStep (PatchCampaignStep_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  PatchCampaign_Idn int, Identifier citext, RunOrder int DEFAULT 0, State int DEFAULT 0, StartDate timestamp, EndDate timestamp,
  Targets_Idn int, TaskId int, SuccessfulDevices int DEFAULT 0, DeploymentSuccessRate int DEFAULT 0, StepTemplate citext);
-- Column order matters: the code reads this table's columns by position.
CREATE TABLE PatchCampaignStepComputer (PatchCampaignStepComputer_Idn serial PRIMARY KEY,
  PatchCampaignStep_Idn int, Name citext, Computer_Idn int, IPAddress citext, ComputerOwner citext, OSName citext,
  TotalPatchesSucceeded int DEFAULT 0, TotalPatchesFailed int DEFAULT 0, TotalPatchesFailedDownload int DEFAULT 0, TotalPatchesUnknown int DEFAULT 0,
  RebootNeeded smallint DEFAULT 0, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  Notes citext, RemoteConsole citext);
CREATE TABLE PatchCampaignStepVulnerability (PatchCampaignStepVulnerability_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  Vulnerability_Idn int, Vul_ID citext, VulGuid citext, PatchCampaign_Idn int, PatchCampaignStep_Idn int,
  IsWindowsVulnerability smallint DEFAULT 0, IsWindowsUpdate smallint DEFAULT 0, DeploymentSuccessRate int DEFAULT 0, TotalDeploys int DEFAULT 0,
  AcceptanceCriteria int DEFAULT 0, ApprovalType int DEFAULT 0, Autofix smallint DEFAULT 0, GoodReports int DEFAULT 0, BadReports int DEFAULT 0,
  FirstReportDate timestamp, LastReportDate timestamp, CountPatchAlreadyDeployed int DEFAULT 0, CountPatchNotApplicable int DEFAULT 0, ComplianceRate int DEFAULT 0);
CREATE TABLE PatchCampaignStepComputerVulnerability (PatchCampaignStepComputerVulnerability_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  PatchCampaignStepVulnerability_Idn int, Computer_Idn int, InstallStatus int DEFAULT 0, AffectedComputersStatus int DEFAULT 0, Patch citext);
CREATE TABLE PatchCampaignAlert (PatchCampaignAlert_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  AlertType int, ReceiverType int, ReceiverId int, CreatedDate timestamp);
CREATE TABLE PatchAutomationCommand (PatchAutomationCommand_Idn serial PRIMARY KEY,
  Name citext, Guid citext, ConsoleUser_Idn int, LastSavedBy citext, LastSavedDate timestamp, Revision int DEFAULT 0,
  Status int DEFAULT 0, ReceiverId int, StartTime timestamp, CommandData citext, Notes citext);
-- ===== Part 005: end =====

-- ==================== 008_ClientConfig (PanelManager: agent configurations) ====================
-- ClientConfig, AgentBehavior and KeyValue come from the 002 block. The agent-configuration
-- plug-in saves more of a configuration (owner, revision, tenant, guid), keeps its name unique (a rename
-- to a name in use fails) and keeps agent-setting types as numbers (002 inserts them as number literals too).
CREATE TABLE Tenant (
    Tenant_Idn serial PRIMARY KEY,
    Name citext,
    UniqueId citext
);

ALTER TABLE ClientConfig
    ADD COLUMN IF NOT EXISTS LinuxPrerequisitesLocation citext,
    ADD COLUMN IF NOT EXISTS Tenant_Idn int CONSTRAINT R_Tenant REFERENCES Tenant (Tenant_Idn),
    ADD COLUMN IF NOT EXISTS Revision int NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS LastSavedDate timestamp,
    ADD COLUMN IF NOT EXISTS LastSavedBy citext,
    ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int,
    ADD COLUMN IF NOT EXISTS Guid citext,
    ADD CONSTRAINT U_ClientConfigName UNIQUE (Name);

ALTER TABLE AgentBehavior ALTER COLUMN BehaviorType TYPE int USING BehaviorType::int;

-- Devices assigned to an agent configuration (ClientCfgComputer_V adds what the agents report).
CREATE TABLE ClientCfgComputer (
    ClientConfig_Idn int REFERENCES ClientConfig (ClientConfig_Idn) ON DELETE CASCADE,
    Computer_Idn int,
    ReportedName citext,
    ReportedVersion citext,
    MarkedForUpgrade int DEFAULT 0
);
CREATE VIEW ClientCfgComputer_V AS SELECT * FROM ClientCfgComputer;

-- What the device list of a configuration shows (DeviceConfigAssignment.GetAssignedDevices).
ALTER TABLE Computer ADD COLUMN IF NOT EXISTS PrimaryOwner citext, ADD COLUMN IF NOT EXISTS HWMonitoringType int;
ALTER TABLE Operating_System ADD COLUMN IF NOT EXISTS OSTYPE citext;
ALTER TABLE CyviVia ADD COLUMN IF NOT EXISTS TargetAgentVer citext, ADD COLUMN IF NOT EXISTS AgentVersion citext;

-- Portal (desktop manager) configurations; Notes tells the base configuration ("Base") from copies.
CREATE TABLE CM_CONFIG (
    CM_CONFIG_Idn serial PRIMARY KEY,
    Name citext,
    Description citext,
    AddLinkToDesktop int DEFAULT 0,
    AddLinkToStartMenu int DEFAULT 0,
    AddLinkToLDProgramGroup int DEFAULT 0,
    ClientCfgXML citext,
    Notes citext,
    Guid citext,
    ConsoleUser_Idn int,
    LastSavedBy citext,
    LastSavedDate timestamp,
    Revision int DEFAULT 0
);

-- The console's audit trail.
CREATE TABLE AuditTrail (
    AuditTrail_Idn serial PRIMARY KEY,
    UserName citext,
    MachineName citext,
    Area citext,
    EventName citext,
    ItemName citext,
    OldValue citext,
    NewValue citext,
    SubOperations citext,
    CoreName citext,
    EventTime timestamp
);

-- Rights of console users other than the administrator (console user 1).
CREATE TABLE ConsoleUserRight (
    ConsoleUser_Idn int,
    RightName citext
);
-- ==================== end of 008_ClientConfig ====================

-- ==================== 003_DorteRen / 007_DorteRenERP (tables named in their own SQL) ====================
-- Computers of a report being built (Report_Wrapper: ID = the report's cache key).
CREATE TABLE MP_ComputerCache (
    ID int,
    Computer_Idn int
);
-- Software licence monitoring results the reports read.
CREATE TABLE MP_LicSoftware (
    SoftwareId serial PRIMARY KEY,
    Vendor citext,
    ProductName citext,
    Version citext
);
CREATE TABLE SLM_ComputerGroup (
    SLM_ComputerGroup_Idn serial PRIMARY KEY,
    GroupName citext
);
CREATE TABLE SLM_ComputerGroupResolution (
    SLM_ComputerGroup_Idn int,
    Computer_Idn int
);
CREATE TABLE SLM_ProductUsageResult (
    SLM_ProductUsageResult_Idn serial PRIMARY KEY,
    Product_Idn int,
    Computer_Idn int,
    METAOBJATTRRELATIONS_IDN int
);
CREATE TABLE SLM_ComplianceAssignment (
    SLM_ComplianceAssignment_Idn serial PRIMARY KEY,
    License_Idn int,
    Product_Idn int,
    ComputerGroup_Idn int,
    Assignments int
);
CREATE TABLE SLM_UnusedLicense (
    SLM_UnusedLicense_Idn serial PRIMARY KEY,
    License_Idn int,
    ComputerGroup_Idn int,
    UnusedLicenses int
);
-- Vulnerabilities detected per computer (a view in the full product; a plain table here).
CREATE TABLE CVDetectedV (
    Computer_Idn int,
    Vul_ID citext,
    SuiteName citext,
    Version citext
);
-- ==================== end of 003_DorteRen / 007_DorteRenERP ====================

-- ==================== 004_CyviViaReportingServices (CyviVia.ReportingServices and the suite classes it calls) ====================
-- Report as the reporting services read and write it: the layout is the report viewer's document
-- (bytes), the chart type is kept as text ("1", "2", "Bar2D", "Pie2D"); a new report is not canned,
-- not synchronised, at revision 0, with a new Guid.
ALTER TABLE Report ALTER COLUMN Layout TYPE bytea USING convert_to(Layout, 'UTF8');
ALTER TABLE Report ALTER COLUMN ChartType TYPE citext;
ALTER TABLE Report ALTER COLUMN IsCanned SET DEFAULT 0;
ALTER TABLE Report ADD COLUMN ReportType int;
ALTER TABLE Report ADD COLUMN SyncEnabled int NOT NULL DEFAULT 0;
ALTER TABLE Report ADD COLUMN Guid citext NOT NULL DEFAULT gen_random_uuid()::text;
ALTER TABLE Report ADD COLUMN LastSavedDate timestamp;
ALTER TABLE Report ADD COLUMN SourceCore citext;
ALTER TABLE Report ADD COLUMN Revision int NOT NULL DEFAULT 0;

-- Reports in report groups (CustomGroup rows of the report type).
CREATE TABLE CustomGroupReport (
    CustomGroup_Idn int,
    Member_Idn int
);

-- Teams: Team_Idn is the ConsoleUser row of the team, ConsoleUser_Idn a member.
CREATE TABLE ConsoleUserTeam (
    Team_Idn int,
    ConsoleUser_Idn int
);

-- One row per report run.
CREATE TABLE ReportUsage (
    ReportUsage_Idn serial PRIMARY KEY,
    Name citext,
    Description citext,
    StartTime timestamp,
    Type citext,
    ScheduleType citext,
    UserName citext,
    RunMode citext
);

-- The columns of a saved query, in order: the attribute's metadata path (as Computer."Device Name"), its alias
-- and its sort position.
CREATE TABLE QueryColumn (
    QueryColumn_Idn serial PRIMARY KEY,
    Query_Idn int,
    ColumnOrder int,
    ColumnName citext,
    Alias citext,
    SortOrder int
);

-- Changes waiting to be copied to the other cores.
CREATE TABLE CoreSyncRequest (
    CoreSyncRequest_Idn serial PRIMARY KEY,
    ObjectType citext,
    ObjectGuid citext,
    Action citext,
    RequestTime timestamp
);
-- ==================== end of 004_CyviViaReportingServices ====================

-- ==================== 006_DorteRenERP / 007_DorteRenERP (ERP console, SLM reports) ====================
-- Include/exclude lists on the sample attribute Computer.Type (source Computer.Type): its values
-- (MP<Table><Column>) and each list's decisions on them (MPInc<Table><Column>: Type 1 included, 2 excluded).
CREATE TABLE MPComputerType (
    MPComputerType_Idn serial PRIMARY KEY,
    Type citext
);
CREATE TABLE MPIncComputerType (
    IncExcIdn int,
    MPComputerType_Idn int,
    Type int
);
-- Power Sort: the attributes with a sort order, each with its own table of (SortValue, OrderIdn).
CREATE TABLE MP_SortAttrs (
    Attribute citext,
    TableName citext
);
CREATE TABLE MP_Sort_OSName (
    SortValue citext,
    OrderIdn int
);
-- Scheduled tasks the console monitors (TaskType 0: a task of LD_TASK).
CREATE TABLE MP_MonitorTask (
    MP_MonitorTask_Idn serial PRIMARY KEY,
    TaskIdn int,
    TaskName citext,
    TaskType int
);
-- Columns the console's SQL needs on tables of the 002 block: the report type is stored by name
-- ('TEXT', 'QUERY', 'SUMMARY'); group memberships name the saved report (MP_ReportList) and the console user.
ALTER TABLE MP_Report ALTER COLUMN Type TYPE citext;
ALTER TABLE MP_Reports_Members ADD COLUMN MP_ReportList_Idn int;
ALTER TABLE CustomGroupConsoleUser ADD COLUMN CustomGroup_Idn int;
ALTER TABLE CustomGroupConsoleUser ADD COLUMN Member_Idn int;
-- ==================== end of 006_DorteRenERP / 007_DorteRenERP ====================

-- ==================== 003_DorteRen (report web site: cores a report may roll up, DorteRen.ERP.MultiCoreDB) ====================
CREATE TABLE MP_MultiCore (
    Core citext PRIMARY KEY,
    Server citext,
    DatabaseName citext,
    ConnectionString citext
);
-- Saved reports (DorteRen.Database.ReportListDatabase / ReportItem): runner URL and the chosen options.
CREATE TABLE MP_ReportList (
    MP_ReportList_Idn serial PRIMARY KEY,
    ReportName citext,
    Description citext,
    URL citext,
    Options citext,
    ReportTypeIdn int
);
-- The SLM reports (007, run by the site) read a licence's secondary product too.
ALTER TABLE SLM_SoftwareLicense ADD COLUMN IF NOT EXISTS SecProdAssociation int;
-- ==================== end of 003_DorteRen ====================

-- ==================== 002_DorteRen ====================
-- Per-computer tables SingleDatabase.DeleteComputer clears (TableOrder); only the key column is used.
CREATE TABLE PWM_State_Consumption (Computer_Idn int);
CREATE TABLE DeviceMonitorComputer (Computer_Idn int);
CREATE TABLE FileInfoInstance (Computer_Idn int);
CREATE TABLE PxeHoldingQueue (Computer_Idn int);
CREATE TABLE CVDetected (Computer_Idn int);
CREATE TABLE CVResults (Computer_Idn int);
CREATE TABLE PWM_WEEKLY_HISTORY (Computer_Idn int);
CREATE TABLE PWM_WEEKLY_USAGE (Computer_Idn int);
CREATE TABLE PWM_CLIENT_INFO (Computer_Idn int);
CREATE TABLE PWM_HISTORICAL_DATA (Computer_Idn int);
-- History rows are per computer (SingleAttribute writes Computer_Idn, ChangeDate, ...; DeleteComputer clears them).
ALTER TABLE History ADD COLUMN IF NOT EXISTS Computer_Idn int;
ALTER TABLE History ADD COLUMN IF NOT EXISTS ChangeDate timestamp;
-- ==================== end of 002_DorteRen ====================

-- ==================== 003_DorteRen (report web site: patch task history) ====================
-- Per task and machine: the patch task's vulnerabilities and outcome (SolneNix.Web.PatchHistory).
CREATE TABLE MP_TaskMachine (
    Task_Name citext,
    Computer_IDN int,
    Vulnerabilities citext,
    Last_Start timestamp,
    Last_End timestamp,
    MAC_Status int,
    MAC_RetCode int
);
-- Per computer and vulnerability: detection and patch state.
CREATE TABLE MP_ComputerPatch (
    Computer_IDN int,
    Vul_ID citext,
    Detected int,
    Lang citext,
    LastScanDate timestamp,
    Patch citext,
    Reason citext,
    Expected citext,
    Found citext,
    DateDetected timestamp,
    PatchInstallSucceeded int,
    PatchDetected citext,
    PatchDetectedDate timestamp,
    PatchInstallDate timestamp,
    PatchInstallStatus citext,
    Updated timestamp
);
-- ==================== end of 003_DorteRen (report web site: patch task history) ====================
