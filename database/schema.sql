-- Schema of the tables the product's jobs use, in PostgreSQL's plainest form (loaded by scripts/db.sh
-- after stubs/OleDb/compat.sql, into schema dbo of database ldms).
-- Names are unquoted, so PostgreSQL folds them to lower case and the product's mixed-case SQL
-- (METAOBJECTS, Computer, [Computer_Idn]) finds them. A table's own id (<Table>_Idn) is a serial:
-- the code inserts without it and reads the new id back with SELECT MAX(...).
-- Licences stay in force: MP_Activation is created empty, and no Account.Tenant table exists
-- (its presence would make every licence check answer yes).
--
-- One block per part; a helper adds its part's tables at the end in its own marked block.

-- ==================== 002_DorteRen (DorteRen.Database, SolneNix.QuabeRex) ====================

-- Inventory: the managed computers and the child tables the sample metadata points at.
CREATE TABLE Computer (
    Computer_Idn serial PRIMARY KEY,
    DeviceId varchar(255),
    DeviceName varchar(255),
    DisplayName varchar(255),
    Type varchar(255),
    ScanType varchar(255),
    LoginName varchar(255),
    LastUpdInvSvr timestamp,
    HWLastScanDate timestamp,
    SWLastScanDate timestamp
);
CREATE TABLE Operating_System (
    Operating_System_Idn serial PRIMARY KEY,
    Computer_Idn int,
    Name varchar(255),
    Version varchar(255)
);
CREATE TABLE NetworkSoftware (
    NetworkSoftware_Idn serial PRIMARY KEY,
    Computer_Idn int
);
CREATE TABLE TCP (
    TCP_Idn serial PRIMARY KEY,
    Computer_Idn int,
    NetworkSoftware_Idn int,
    Address varchar(255),
    SubnetMask varchar(255),
    HostName varchar(255)
);

-- Inventory metadata: objects (tree through METAOBJRELATIONS), attributes, and where each
-- attribute of an object is stored (METAOBJATTRRELATIONS.TABLENAME + METAATTRIBUTES.ATTRNAME).
CREATE TABLE METASYSTEMS (
    METASYSTEMS_IDN serial PRIMARY KEY,
    SYSTEM_IDN int,
    MDVERSION varchar(255),
    MDMODIFIED timestamp,
    LASTSLMCOMPLIANCEDATE timestamp
);
CREATE TABLE METAOBJECTS (
    METAOBJECTS_IDN serial PRIMARY KEY,
    OBJECTNAME varchar(255),
    OBJTYPE int,
    INVDATA int,
    RELTBL int,
    TBLRESET int,
    DEF varchar(255), ENU varchar(255), FRA varchar(255), DEU varchar(255), JPN varchar(255),
    CHS varchar(255), PTB varchar(255), ESP varchar(255), CHT varchar(255), RUS varchar(255), KOR varchar(255)
);
CREATE TABLE METAOBJRELATIONS (
    METAOBJRELATIONS_IDN serial PRIMARY KEY,
    PARENTREL_IDN int,
    METAOBJECTS_IDN int,
    BITMAP varchar(255)
);
CREATE TABLE METAATTRIBUTES (
    METAATTRIBUTES_IDN serial PRIMARY KEY,
    ATTRNAME varchar(255),
    LENGTH int,
    DATATYPE int,
    DISPLAYMASK varchar(255),
    DEF varchar(255), ENU varchar(255), FRA varchar(255), DEU varchar(255), JPN varchar(255),
    CHS varchar(255), PTB varchar(255), ESP varchar(255), CHT varchar(255), RUS varchar(255), KOR varchar(255)
);
CREATE TABLE METAOBJATTRRELATIONS (
    METAOBJATTRRELATIONS_IDN serial PRIMARY KEY,
    METAATTRIBUTES_IDN int,
    METAOBJRELATIONS_IDN int,
    TABLENAME varchar(255),
    PARENTTABLE varchar(255),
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
    INPUTMASK varchar(255)
);
CREATE TABLE UNMODELEDDATA (
    UNMODELEDDATA_IDN serial PRIMARY KEY,
    COMPUTER_IDN int,
    METAOBJATTRRELATIONS_IDN int,
    DATASTRING text,
    DATAINT int,
    DATADATE timestamp,
    DATABLOB bytea
);

-- Name/value settings (SMTP settings ERP_SMTP*, ...).
CREATE TABLE MP_Configuration (
    Name varchar(255),
    Value text
);

-- Local product activation: stays empty here (no key file, so nothing is licensed).
CREATE TABLE MP_Activation (
    MP_Activation_Idn serial PRIMARY KEY,
    KeyFile text,
    ActivationDate timestamp,
    ServerId varchar(255)
);

-- The other tables named in the part's SQL (columns as the SQL names them; types from use).
CREATE TABLE ActiveDirectory (
    ActiveDirectory_Idn serial PRIMARY KEY,
    SecureData text,
    ServicePath text
);

CREATE TABLE ActiveDirectoryGroup (
    ActiveDirectoryGroup_Idn serial PRIMARY KEY,
    ActiveDirectory_Idn int,
    GroupGuid varchar(255),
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
    BehaviorType varchar(255),
    BehaviorXML bytea,
    ConsoleUser_Idn int,
    Guid varchar(255),
    LastSavedBy varchar(255),
    LastSavedDate timestamp,
    Name varchar(255),
    Notes text,
    Revision int,
    SourceCore varchar(255),
    SyncEnabled int
);

CREATE TABLE Alias (
    Alias_Idn serial PRIMARY KEY,
    NewTitle text,
    NewVendor varchar(255),
    OriginalTitle text,
    OriginalVendor varchar(255)
);

CREATE TABLE AM_STATICLISTS (
    LISTVALUE text,
    METAOBJATTRRELATIONS_IDN int
);

CREATE TABLE APM_LDAP_SERVER (
    APM_LDAP_SERVER_IDN serial PRIMARY KEY,
    LDAP_PASSWORD varchar(255),
    LDAP_SECURITY int,
    LDAP_SERVER_URL varchar(255),
    LDAP_USERNAME varchar(255)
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
    POLICY_CAT varchar(255),
    POLICY_CMD_LINE varchar(255),
    POLICY_GUID varchar(255),
    POLICY_INFO text,
    POLICY_NAME varchar(255),
    POLICY_PKG_TYPE int
);

CREATE TABLE APM_POLICY_QUERY (
    APM_POLICY_QUERY_IDN serial PRIMARY KEY,
    LDAP_SERVER_DBID int,
    Name varchar(255),
    QUERYATTR varchar(255),
    QUERYCMD text,
    QUERYROOT varchar(255),
    QUERY_NAME varchar(255),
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
    CANONICAL_NAME varchar(255),
    OBJECT_TYPE int,
    USER_NAME varchar(255)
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
    POLICY_TG_NAME varchar(255),
    POLICY_TG_TYPE int,
    TARGET_TYPE int
);

CREATE TABLE ApmCommandLines (
    ApmCommandLines_Idn serial PRIMARY KEY,
    cmdLine text,
    cmdLine70 text,
    cmdLine80 text,
    cmdLine85 text,
    cmdLine87 text,
    LD_TASK_IDN int,
    version varchar(255)
);

CREATE TABLE ApmTaskMarshaledData (
    ApmTaskMarshaledData_Idn serial PRIMARY KEY,
    Identifier varchar(255),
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
    Name varchar(255),
    OsType int,
    ProductType int,
    Settings bytea
);

CREATE TABLE ConsoleUser (
    ConsoleUser_Idn serial PRIMARY KEY,
    AdRights int,
    Email varchar(255),
    Groups varchar(255),
    LastLogin timestamp,
    Name varchar(255),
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
    UserName varchar(255),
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
    ConfigurationName varchar(255),
    ConfigurationValue varchar(255)
);

CREATE TABLE CustomGroup (
    CustomGroup_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Name varchar(255),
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
    Name varchar(255),
    Type int
);

CREATE TABLE DA_Manufacturer (
    DA_Manufacturer_Idn serial PRIMARY KEY,
    ManufacturerName varchar(255)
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
    Value text
);

CREATE TABLE DA_ProductName (
    DA_ProductName_Idn serial PRIMARY KEY,
    ProductName varchar(255)
);

CREATE TABLE DA_ProductVersion (
    DA_ProductVersion_Idn serial PRIMARY KEY,
    ProductVersion varchar(255)
);

CREATE TABLE DashBoardCfg (
    DashBoardCfg_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    FrameID int,
    RptASP varchar(255),
    RptParams text
);

CREATE TABLE DashBoardWidget (
    DashBoardWidget_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    ReportName varchar(255),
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
    CustomMessage text,
    CustomMessageTimeout int,
    DefaultTimeoutAction int,
    DeferralSnoozeTime timestamp,
    DelayUntilLogin int,
    Description text,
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
    Name varchar(255),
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
    DEVICEGROUPCOMMENT text,
    DEVICEGROUPINFO_MASK int,
    GROUPID varchar(255),
    GROUPNAME varchar(255)
);

CREATE TABLE DistributionTaskLog (
    DistributionTaskLog_Idn serial PRIMARY KEY,
    COMPUTER_IDN int,
    LD_Task_Idn int,
    LogData text
);

CREATE TABLE DPI_SQL_QUERY (
    QUERY_ID int,
    QUERY_NAME varchar(255),
    QUERY_TEXT text
);

CREATE TABLE DPIReportList (
    Description text,
    Options int,
    ReportIdn int,
    ReportName varchar(255),
    ReportTypeIdn int,
    URL text
);

CREATE TABLE DPIReportType (
    Name varchar(255),
    ReportTypeIdn int
);

CREATE TABLE EventLog_LogCats (
    LogCat int
);

CREATE TABLE EventLog_LogNames (
    LogName varchar(255)
);

CREATE TABLE EventLog_LogSources (
    LogSource varchar(255)
);

CREATE TABLE FileInfo (
    FileInfo_Idn serial PRIMARY KEY,
    Action int,
    Discovered timestamp,
    FileName varchar(255),
    FileSize int,
    PatchAction int,
    ScanMethod int,
    Title text,
    UserEdit int,
    Vendor varchar(255),
    Version varchar(255),
    Virtual int
);

CREATE TABLE History (
    MetaObjAttrRelations_Idn int
);

CREATE TABLE KeyValue (
    KeyValue_Idn serial PRIMARY KEY,
    ApplicationName varchar(255),
    ByteValue bytea,
    IntValue int,
    KeyName varchar(255),
    KeyType int,
    StringValue text,
    TimeStamp timestamp
);

CREATE TABLE KeyValueStringArray (
    KeyValue_Idn int,
    StringValue text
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
    MESSAGE text
);

CREATE TABLE LD_SCHEDULE_EXE (
    LD_SCHEDULE_EXE_IDN serial PRIMARY KEY,
    EXE_CLSID varchar(255),
    EXE_NAME varchar(255),
    EXE_UNC varchar(255),
    IGSCLIENT_ASSEMBLY varchar(255),
    IGSCLIENT_CLASS varchar(255),
    IGSSERVER_ASSEMBLY varchar(255),
    IGSSERVER_CLASS varchar(255),
    STHClientAssembly varchar(255),
    STHClientClass varchar(255),
    STHServerClassId varchar(255)
);

CREATE TABLE LD_TASK (
    LD_TASK_IDN serial PRIMARY KEY,
    ALWAYS_RUN int,
    COMMON_CUSTOMGROUP_IDN int,
    CONSOLEUSER_IDN int,
    DAY_MONTH_FLAGS int,
    DAY_WEEK_FLAGS int,
    DELIVERYMETHOD_IDN int,
    GroupTag varchar(255),
    ISPUBLIC int,
    LAST_END timestamp,
    LAST_MODIFIED timestamp,
    LAST_RESCHEDULE_TIMET int,
    LAST_START timestamp,
    LAST_STATUS int,
    LD_TASK_CONFIG_IDN int,
    LimitByAllowedMachines int,
    MAX_RETRIES int,
    Name varchar(255),
    NEXT_START timestamp,
    PACKAGE_IDN int,
    PROCESSING_CHECKPOINT int,
    QUERY_IDN int,
    QUERY_TYPE int,
    REMOTE_OBJECT_HASH varchar(255),
    REMOTE_OBJECT_NAME varchar(255),
    RESCHEDULE_TYPE int,
    ScopeUser_Idn int,
    SKELETON_COMPLETE int,
    TASK_NAME varchar(255),
    TASK_REBOOT_MACHINES int,
    TASK_STATUS int,
    TASK_WAKE_MACHINES int,
    TIMES_TRIED int,
    USER_CUSTOMGROUP_IDN int
);

CREATE TABLE LD_TASK_CONFIG (
    LD_TASK_CONFIG_IDN serial PRIMARY KEY,
    CFG_NAME varchar(255),
    CFG_PARAMS bytea,
    LD_SCHEDULE_EXE_IDN int
);

CREATE TABLE LD_TASK_MACHINE (
    APM_POLICY_USERS_IDN int,
    COMPUTER_IDN int,
    CUSTOM_MESSAGE text,
    LD_TASK_IDN int,
    MAC_RETCODE int,
    MAC_STATUS int,
    MAC_WOKE_UP int,
    RETCODE_MESSAGE text,
    SOURCE_IDN int,
    SOURCE_TYPE int,
    STATUS_TIME timestamp
);

CREATE TABLE LD_TASK_SMTP (
    LD_TASK_SMTP_IDN serial PRIMARY KEY,
    AuthenticationProtocol int,
    Host varchar(255),
    LD_TASK_IDN int,
    Password varchar(255),
    Port int,
    ReplyEmail varchar(255),
    SendUsing int,
    UserName varchar(255),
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
    Description text,
    LastHashClearTime timestamp
);

CREATE TABLE METABLOCKED (
    METABLOCKED_IDN serial PRIMARY KEY
);

CREATE TABLE METAEQUIVALENTS (
    METAEQUIVALENTS_IDN serial PRIMARY KEY,
    EQUIVFQA varchar(255),
    INPUTFQA varchar(255)
);

CREATE TABLE MobileDeviceAttributes (
    Computer_Idn int
);

CREATE TABLE MP_AC_Devices (
    MP_AC_Devices_Idn serial PRIMARY KEY,
    DeviceName varchar(255)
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
    Config text,
    Description text,
    MP_AddOn_Types_Idn int,
    Name varchar(255),
    Product varchar(255),
    RunOrder int,
    SystemConfig int,
    Product_Idn int
);

CREATE TABLE MP_AddOn_Config_Reload (
    LastUpdate timestamp
);

CREATE TABLE MP_AddOn_Groups (
    MP_AddOn_Groups_Idn serial PRIMARY KEY,
    GroupName varchar(255),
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
    PriorGroups varchar(255)
);

CREATE TABLE MP_AddOn_Groups_Members (
    MP_AddOn_Groups_Members_Idn serial PRIMARY KEY,
    MP_AddOn_Groups_Idn int,
    MP_AddOn_Config_Idn int
);

CREATE TABLE MP_AddOn_Log (
    EntryDate timestamp,
    LogCount int,
    Message text,
    Module varchar(255),
    Product varchar(255)
);

CREATE TABLE MP_AddOn_Scheduled (
    MP_AddOn_Scheduled_Idn serial PRIMARY KEY,
    MP_AddOn_Config_Idn int,
    TASK_NAME varchar(255)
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
    Class varchar(255),
    Dll varchar(255),
    Icon varchar(255),
    Name varchar(255),
    Params text
);

CREATE TABLE MP_Addresses_Groups (
    MP_Addon_Groups_Idn int
);

CREATE TABLE MP_Application (
    FK_Parent_GUID varchar(255),
    GUID varchar(255)
);

CREATE TABLE MP_Barcode_History (
    Computer_Idn int,
    DateChanged timestamp
);

CREATE TABLE MP_BU_Fields (
    MP_BU_Fields_Idn serial PRIMARY KEY,
    FieldName varchar(255),
    MP_BU_OrgType_Idn int,
    MP_BU_Type int
);

CREATE TABLE MP_BU_Levels (
    MP_BU_Levels_Idn serial PRIMARY KEY,
    LevelA int,
    LevelName varchar(255),
    MP_BU_OrgType_Idn int
);

CREATE TABLE MP_BU_Map_Values (
    MP_BU_Map_Values_Idn serial PRIMARY KEY,
    BU_Maps_Idn int,
    MP_BU_Maps_Idn int,
    Value text
);

CREATE TABLE MP_BU_Maps (
    MP_BU_Maps_Idn serial PRIMARY KEY,
    BUName varchar(255),
    Imported int,
    LastImported timestamp,
    MP_BU_Levels_Idn int,
    MP_BU_OrgType_Idn int,
    Parent_Idn int
);

CREATE TABLE MP_BU_OrgType (
    MP_BU_OrgType_Idn serial PRIMARY KEY,
    TypeName varchar(255)
);

CREATE TABLE MP_ConsoleExtender (
    MP_ConsoleExtender_Idn serial PRIMARY KEY,
    CmdLine text,
    DisplayName varchar(255),
    DisplayOrder int,
    EnabledAction int,
    Executable varchar(255),
    GroupName varchar(255),
    Product varchar(255),
    QueryString text,
    Separator int
);

CREATE TABLE MP_EXEC_MACHINE (
    CBAStatus int,
    CommandText text,
    DeviceID varchar(255),
    DeviceName varchar(255),
    Duration int,
    EndDate timestamp,
    ExecScript_Idn int,
    ExitCode int,
    StartDate timestamp
);

CREATE TABLE MP_IEAttrs (
    MP_IEAttrs_Idn serial PRIMARY KEY,
    Attribute varchar(255),
    SourceColumn varchar(255),
    SourceTable varchar(255),
    TableName varchar(255)
);

CREATE TABLE MP_IncExc (
    Description text,
    IEAttrsIdn1 int,
    IEAttrsIdn2 int,
    IncExcIdn int,
    IncName varchar(255)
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
    Value text
);

CREATE TABLE MP_Query (
    MP_Query_Idn serial PRIMARY KEY,
    Name varchar(255),
    QueryString text
);

CREATE TABLE MP_Report (
    MP_Report_Idn serial PRIMARY KEY,
    Data text,
    Description text,
    GUID varchar(255),
    Name varchar(255),
    Product varchar(255),
    SampleUrl text,
    SubGroup varchar(255),
    Summary text,
    Type int,
    URL text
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
    CFG_NAME varchar(255),
    PkgType int,
    TIME2CREATE int,
    TIME2INSTALL int
);

CREATE TABLE MP_SC_Configuration (
    MP_SC_Configuration_Idn serial PRIMARY KEY,
    Name varchar(255),
    Value text
);

CREATE TABLE MP_Sched_Log (
    LastStatus varchar(255),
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
    ScriptName varchar(255)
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
    SoftwareProduct varchar(255)
);

CREATE TABLE MP_Tokens (
    MP_Tokens_Idn serial PRIMARY KEY,
    Title text,
    TName varchar(255),
    Value text
);

CREATE TABLE MP_UDDConfig (
    MP_UDDConfig_Idn serial PRIMARY KEY,
    AdvancedName varchar(255),
    ClientConfig_Idn int,
    ConfigType int,
    Name varchar(255),
    QueryString text
);

CREATE TABLE MP_UDDEnabled (
    MP_UDDEnabled_Idn serial PRIMARY KEY,
    LD_TASK_CONFIG_IDN int
);

CREATE TABLE MP_UDDExcluded (
    MP_UDDExcluded_Idn serial PRIMARY KEY,
    ExcValue varchar(255)
);

CREATE TABLE MP_ViewState (
    LastAccessed timestamp,
    Value bytea,
    ViewStateId varchar(255)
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
    Settings text
);

CREATE TABLE PACKAGE (
    PACKAGE_IDN serial PRIMARY KEY,
    BACKGROUND int,
    COMMAND_LINE text,
    CONSOLEUSER_IDN int,
    DESCRIPTION text,
    DesktopShortcut int,
    EnableVirtualAppShortcuts int,
    HEAL_OPTIONS int,
    INSTALL int,
    IsCyviviaVirtualApp2 int,
    LegacyApmCmdLine text,
    LegacyApmGuid varchar(255),
    LegacyApmName varchar(255),
    Name varchar(255),
    PACKAGE_FILES_HASH_IDN int,
    PACKAGE_GUID varchar(255),
    PRE_REQ_QUERY_IDN int,
    ReturnCodeTemplate_Idn int,
    RunAs int,
    RunMSIExecDirectly int,
    ShortcutName varchar(255),
    ShortcutPath varchar(255),
    TYPE int,
    Uninstall_IDN int
);

CREATE TABLE PACKAGE_DETECTION (
    ITEM_ORDER int,
    NAME varchar(255),
    PACKAGE_IDN int,
    VALUE text
);

CREATE TABLE PACKAGE_FILES (
    PACKAGE_FILES_IDN serial PRIMARY KEY,
    COMMAND_LINE text,
    FLAGS int,
    PACKAGE_FILES_HASH_IDN int,
    PACKAGE_IDN int
);

CREATE TABLE PACKAGE_FILES_HASH (
    PACKAGE_FILES_HASH_IDN serial PRIMARY KEY,
    FILE_SIZE int,
    FULL_PATH text,
    HASH varchar(255)
);

CREATE TABLE PACKAGE_RELATIONSHIPS (
    PACKAGE_RELATIONSHIPS_IDN serial PRIMARY KEY,
    PACKAGE_IDN int,
    RELATIONSHIP_IDN int,
    TYPE int
);

CREATE TABLE PACKAGE_RPM_DEPENDENCIES (
    PACKAGE_RPM_DEPENDENCIES_IDN serial PRIMARY KEY,
    LibraryName varchar(255),
    LibraryToken varchar(255),
    LibraryType varchar(255),
    LibraryVersion varchar(255),
    PACKAGE_RPM_INFO_IDN int
);

CREATE TABLE PACKAGE_RPM_INFO (
    PACKAGE_RPM_INFO_IDN serial PRIMARY KEY,
    HashCode varchar(255),
    RPMName varchar(255)
);

CREATE TABLE PACKAGE_RPM_LIB_EX (
    PACKAGE_RPM_LIB_EX_IDN serial PRIMARY KEY,
    LibraryName varchar(255)
);

CREATE TABLE Permission (
    Permission_Idn serial PRIMARY KEY,
    PermissionDefinition_Idn int
);

CREATE TABLE PermissionDefinition (
    PermissionDefinition_Idn serial PRIMARY KEY,
    Id int,
    Name varchar(255),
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
    Name varchar(255)
);

CREATE TABLE PermissionRight (
    PermissionRight_Idn serial PRIMARY KEY,
    LDRight_Idn int,
    Permission_Idn int
);

CREATE TABLE PreferredServer (
    PreferredServer_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Credentials text,
    Description text,
    HttpTestUri varchar(255),
    ServerName varchar(255),
    TestingOptions int
);

CREATE TABLE PreferredServerIPLimit (
    PreferredServerIPLimit_Idn serial PRIMARY KEY,
    EndingIPAddress varchar(255),
    PreferredServer_Idn int,
    StartingIPAddress varchar(255)
);

CREATE TABLE Product (
    Product_Idn serial PRIMARY KEY,
    Action int,
    DADefined int,
    DataSourceType int,
    Discovered timestamp,
    EsidSuiteName varchar(255),
    FileMatching int,
    Ignore int,
    LDMSProduct int,
    LicenseSuite_Idn int,
    MainExe varchar(255),
    Manufacturer_Idn int,
    OriginalID varchar(255),
    Orig_Manufacturer_Idn int,
    OS varchar(255),
    ProductGroup_Idn int,
    ProductGUID varchar(255),
    ProductName varchar(255),
    Publisher varchar(255),
    QueryIdn int,
    Title text,
    Version varchar(255),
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
    Title text,
    Product_Idn int
);

CREATE TABLE ProductGroupScope (
    ProductGroupScope_Idn serial PRIMARY KEY,
    CustomGroup_Idn int,
    Scope_Idn int
);

CREATE TABLE ProductHash (
    ProductHash_Idn serial PRIMARY KEY,
    ProductHash varchar(255),
    Product_Idn int
);

CREATE TABLE ProductLicense (
    ProductLicense_Idn serial PRIMARY KEY,
    LicenseNumber varchar(255),
    Location varchar(255),
    Note varchar(255),
    OrderNumber varchar(255),
    Owner varchar(255),
    ProductLicenseType int,
    PurchaseDate timestamp,
    Quantity int,
    Reseller varchar(255),
    SerialNumber varchar(255),
    UnitPrice numeric(19,4),
    Product_Idn int,
    CustomGroupProduct_Idn int
);

CREATE TABLE Query (
    Query_Idn serial PRIMARY KEY,
    ConsoleUser_Idn int,
    Filter text,
    Name varchar(255),
    QuerySQL text,
    QueryType int
);

CREATE TABLE QueryFields (
    QueryFields_Idn serial PRIMARY KEY,
    BNFFields text,
    DispName varchar(255),
    Qualifier varchar(255),
    Query_Idn int
);

CREATE TABLE QueryGroup (
    QueryGroup_Idn serial PRIMARY KEY,
    Name varchar(255),
    Parent_Idn int
);

CREATE TABLE QueryGroupMember (
    QueryGroupMember_Idn serial PRIMARY KEY,
    Foreign_Idn int,
    QueryGroup_Idn int
);

CREATE TABLE QuerySort (
    QuerySort_Idn serial PRIMARY KEY,
    BNFSort text,
    Query_Idn int
);

CREATE TABLE QueryTypeEnum (
    QueryTypeEnum_Idn serial PRIMARY KEY,
    Name varchar(255),
    QueryType int
);

CREATE TABLE Report (
    Report_Idn serial PRIMARY KEY,
    ChartField varchar(255),
    ChartType int,
    ConsoleUser_Idn int,
    Description text,
    DialogRef text,
    IsCanned int,
    Layout text,
    Name varchar(255),
    Query_Idn int,
    ReportTemplateType int,
    RPTBlob bytea,
    Title text,
    Type int
);

CREATE TABLE ReportTemplate (
    ReportTemplate_Idn serial PRIMARY KEY,
    Description text,
    Template bytea,
    Title text
);

CREATE TABLE ScheduledQueries (
    ScheduledQueries_Idn serial PRIMARY KEY,
    LD_TASK_IDN int,
    Query_Idn int,
    Query_Type int
);

CREATE TABLE Scope (
    Scope_Idn serial PRIMARY KEY,
    BNF varchar(255),
    Description text,
    Directory_Idn int,
    LastResolution timestamp,
    Name varchar(255),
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
    Description text,
    FileName varchar(255),
    IsMBCSScript int,
    Private int,
    ScriptType int
);

CREATE TABLE SLM_ActiveDirectory (
    SLM_ActiveDirectory_Idn serial PRIMARY KEY,
    SecureData text,
    ServicePath text
);

CREATE TABLE SLM_ADGROUPDENIED (
    SLM_ADGROUPDENIED_Idn serial PRIMARY KEY,
    ADGROUPGUID varchar(255),
    PRODUCT_Idn int
);

CREATE TABLE SLM_ADGROUPSDENIEDFILE (
    SLM_ADGROUPSDENIEDFILE_Idn serial PRIMARY KEY,
    ADGROUPGUID varchar(255)
);

CREATE TABLE SLM_ADMemberof (
    SLM_ADMemberof_Idn serial PRIMARY KEY,
    MemberOfDistinguishedName text,
    MySelf_Idn int
);

CREATE TABLE SLM_ADObject (
    SLM_ADObject_Idn serial PRIMARY KEY,
    ClassType int,
    DistinguishedName text,
    GroupType int,
    IsBuiltinDomain int,
    IsComputer int,
    IsContainer int,
    IsDomainDNS int,
    IsGroup int,
    IsOU int,
    IsSecurityGroup int,
    Name varchar(255),
    ObjectGUID varchar(255),
    ObjPath text,
    ParentDistinguishedName text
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
    ADGROUPGUID varchar(255),
    FileInfo_Idn int
);

CREATE TABLE SLM_DENIEDFILESBYLDGROUP (
    SLM_DENIEDFILESBYLDGROUP_Idn serial PRIMARY KEY,
    FileInfo_Idn int,
    LDGROUPGUID varchar(255)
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
    Name varchar(255)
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
    Name varchar(255),
    PriProdAssociation int,
    PriProdAssoName varchar(255),
    PurchaseQuantity int,
    Quantity int,
    ShipAddr1 varchar(255),
    SoftwareLicenseType int
);

CREATE TABLE TaskAllowedMachines (
    COMPUTER_IDN int,
    LD_TASK_IDN int
);

CREATE TABLE TaskBnfMacros (
    BnfMacros text,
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
    DestinationPath text,
    Hash varchar(255),
    LD_TASK_IDN int,
    SourceUri text
);

CREATE TABLE TaskPolicy (
    TaskPolicy_Idn serial PRIMARY KEY,
    APMFrequency int,
    APMPeriodicPeriod int,
    APMType int,
    Description text,
    FULL_PATH text,
    Guid varchar(255),
    HASH varchar(255),
    LD_TASK_IDN int,
    LegacyApmCmdLine text,
    Name varchar(255)
);

CREATE TABLE TrustedCerts (
    TrustedCerts_Idn serial PRIMARY KEY,
    CertKey varchar(255),
    Computer varchar(255),
    Computer_Idn int,
    Created timestamp,
    Hash varchar(255),
    Organization varchar(255)
);

CREATE TABLE UNMANAGEDNODES (
    UNMANAGEDNODES_IDN serial PRIMARY KEY,
    AMT int,
    AMTGuid varchar(255),
    ARPDISCOVERED int,
    CBAPRESENT int,
    CMMGUID varchar(255),
    CMMSLIMPORT int,
    CMMSNMPPORT int,
    CURRENTUSER varchar(255),
    DEVICEGROUPINFO_IDN int,
    ENCRYPTIONLEVEL int,
    FIRSTSCANTIME timestamp,
    IPADDRESS varchar(255),
    IPMIGUID varchar(255),
    LASTSCANTIME timestamp,
    MANUFACTURER varchar(255),
    MOVE_STATUS int,
    NODENAME varchar(255),
    NUMBEROFSCAN int,
    OSNAME varchar(255),
    PHYSADDRESS varchar(255),
    SIGNALSTRENGTH int,
    SUBNETMASK varchar(255),
    VIRTUALHOST int,
    WAPDISCOVERED int,
    WAPEXCEPTION int,
    WORKFLOWSTATUSID int,
    WORKGROUP varchar(255),
    XDDEXCEPTION int
);

CREATE TABLE Vulnerability (
    Vulnerability_Idn serial PRIMARY KEY,
    Alert int,
    AutoFix int,
    Compliance int,
    Vul_ID varchar(255)
);

-- ==================== end of 002_DorteRen ====================

-- ===== Part 005 (patch-campaign automation) and the suite classes it calls: begin =====
-- Common columns of the suite's stored objects: Name, Guid, ConsoleUser_Idn (owner), LastSavedBy,
-- LastSavedDate, Revision. Flags are smallint (0/1).
-- Core tables made by the blocks above get the columns used here.
ALTER TABLE Computer ADD COLUMN IF NOT EXISTS QualifiedUser varchar(255);
ALTER TABLE Operating_System ADD COLUMN IF NOT EXISTS OSType varchar(255);
ALTER TABLE LD_TASK ADD COLUMN IF NOT EXISTS Name varchar(255), ADD COLUMN IF NOT EXISTS Guid varchar(64),
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy varchar(255),
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS TaskType int DEFAULT 0, ADD COLUMN IF NOT EXISTS UI int DEFAULT 0, ADD COLUMN IF NOT EXISTS consoleuserid int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ScopeUser_Idn int DEFAULT 0, ADD COLUMN IF NOT EXISTS userGroupId int DEFAULT 0, ADD COLUMN IF NOT EXISTS packageid int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Overrides text, ADD COLUMN IF NOT EXISTS ClientPolicyXml text;
ALTER TABLE LD_TASK_MACHINE ADD COLUMN IF NOT EXISTS MAC_RETCODE int;
ALTER TABLE PACKAGE ADD COLUMN IF NOT EXISTS Name varchar(255), ADD COLUMN IF NOT EXISTS Guid varchar(64),
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy varchar(255),
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Type int DEFAULT 0, ADD COLUMN IF NOT EXISTS EnableVirtualAppShortcuts int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS IsCyviviaVirtualApp2 int DEFAULT 0, ADD COLUMN IF NOT EXISTS EnableLoggedOffUserInstall int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS PrimaryFile varchar(1024);
ALTER TABLE Vulnerability ADD COLUMN IF NOT EXISTS Name varchar(255), ADD COLUMN IF NOT EXISTS Guid varchar(64),
  ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int, ADD COLUMN IF NOT EXISTS LastSavedBy varchar(255),
  ADD COLUMN IF NOT EXISTS LastSavedDate timestamp, ADD COLUMN IF NOT EXISTS Revision int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Type int DEFAULT 0, ADD COLUMN IF NOT EXISTS Status int DEFAULT 0, ADD COLUMN IF NOT EXISTS Severity int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Platform varchar(64), ADD COLUMN IF NOT EXISTS Category varchar(64), ADD COLUMN IF NOT EXISTS PublishDate timestamp,
  ADD COLUMN IF NOT EXISTS AutoFix int DEFAULT 0, ADD COLUMN IF NOT EXISTS AutofixScopes varchar(1024);

-- Reboot state and scan time the agent reports (the core table named after the agent).
CREATE TABLE CyviVia (Computer_Idn int, RebootNeeded smallint DEFAULT 0, FileDate timestamp);
CREATE TABLE LDAP_QUERY (LDAP_QUERY_IDN serial PRIMARY KEY, LDAP_PATH varchar(1024), FILTER varchar(2048));

-- Task groups and the task targets besides computers (LD_TASK_MACHINE.MAC_RETCODE: 1001 waiting, 0 done, 1002 download failed).
CREATE TABLE LD_TASK_GROUP (LD_TASK_GROUP_IDN serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0, parentID int DEFAULT 0);
CREATE TABLE LD_TASK_LDAP (LD_TASK_IDN int NOT NULL, APM_POLICY_USERS_IDN int NOT NULL);
CREATE TABLE LD_TASK_QUERY (LD_TASK_IDN int NOT NULL, QUERY_TYPE int, QUERY_IDN int);
CREATE TABLE Targets (Targets_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0, Items text);

-- Patch content: vulnerabilities/bulletins (Type 1 = bulletin; Status 1 subscribed, 2 scanning), their
-- patches, custom groups of them, filters, what agents' scans still detect, application reports, settings.
CREATE TABLE Patch (Patch_Idn serial PRIMARY KEY, Vulnerability_Idn int, Name varchar(255));
CREATE TABLE CustomGroupVulnerability (CustomGroup_Idn int, Member_Idn int);
CREATE TABLE FilterDefinition (FilterDefinition_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  IsPatchCampaignFilter smallint DEFAULT 0, MinimumSeverity int DEFAULT 0, Platform varchar(64), Category varchar(64));
CREATE TABLE DetectedVulnerability (Computer_Idn int, Vulnerability_Idn int);
CREATE TABLE AppMonReport (Computer_Idn int, Vul_ID varchar(255), GoodReports int DEFAULT 0, BadReports int DEFAULT 0, FirstReportDate timestamp, LastReportDate timestamp);
CREATE TABLE PatchSettings (Name varchar(255) PRIMARY KEY, Value varchar(1024));

-- Patch automation: templates, campaigns, steps, their computers and vulnerabilities, alerts, queued commands.
CREATE TABLE PatchCampaignTemplate (PatchCampaignTemplate_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  State int DEFAULT 0, FilterDefinition_Idn int DEFAULT 0, Configuration text);
CREATE TABLE PatchCampaign (PatchCampaign_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  State int DEFAULT 0, StartDate timestamp, EndDate timestamp, PatchCampaignTemplate_Idn int, RepairTaskGroup_Idn int, Configuration text);
CREATE TABLE PatchCampaignStep (PatchCampaignStep_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  PatchCampaign_Idn int, Identifier varchar(64), RunOrder int DEFAULT 0, State int DEFAULT 0, StartDate timestamp, EndDate timestamp,
  Targets_Idn int, TaskId int, SuccessfulDevices int DEFAULT 0, DeploymentSuccessRate int DEFAULT 0, StepTemplate text);
-- Column order matters: the code reads this table's columns by position.
CREATE TABLE PatchCampaignStepComputer (PatchCampaignStepComputer_Idn serial PRIMARY KEY,
  PatchCampaignStep_Idn int, Name varchar(255), Computer_Idn int, IPAddress varchar(64), ComputerOwner varchar(255), OSName varchar(255),
  TotalPatchesSucceeded int DEFAULT 0, TotalPatchesFailed int DEFAULT 0, TotalPatchesFailedDownload int DEFAULT 0, TotalPatchesUnknown int DEFAULT 0,
  RebootNeeded smallint DEFAULT 0, Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  Notes text, RemoteConsole varchar(255));
CREATE TABLE PatchCampaignStepVulnerability (PatchCampaignStepVulnerability_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  Vulnerability_Idn int, Vul_ID varchar(255), VulGuid varchar(64), PatchCampaign_Idn int, PatchCampaignStep_Idn int,
  IsWindowsVulnerability smallint DEFAULT 0, IsWindowsUpdate smallint DEFAULT 0, DeploymentSuccessRate int DEFAULT 0, TotalDeploys int DEFAULT 0,
  AcceptanceCriteria int DEFAULT 0, ApprovalType int DEFAULT 0, Autofix smallint DEFAULT 0, GoodReports int DEFAULT 0, BadReports int DEFAULT 0,
  FirstReportDate timestamp, LastReportDate timestamp, CountPatchAlreadyDeployed int DEFAULT 0, CountPatchNotApplicable int DEFAULT 0, ComplianceRate int DEFAULT 0);
CREATE TABLE PatchCampaignStepComputerVulnerability (PatchCampaignStepComputerVulnerability_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  PatchCampaignStepVulnerability_Idn int, Computer_Idn int, InstallStatus int DEFAULT 0, AffectedComputersStatus int DEFAULT 0, Patch varchar(255));
CREATE TABLE PatchCampaignAlert (PatchCampaignAlert_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  AlertType int, ReceiverType int, ReceiverId int, CreatedDate timestamp);
CREATE TABLE PatchAutomationCommand (PatchAutomationCommand_Idn serial PRIMARY KEY,
  Name varchar(255), Guid varchar(64), ConsoleUser_Idn int, LastSavedBy varchar(255), LastSavedDate timestamp, Revision int DEFAULT 0,
  Status int DEFAULT 0, ReceiverId int, StartTime timestamp, CommandData text, Notes text);
-- ===== Part 005: end =====

-- ==================== 008_ClientConfig (PanelManager: agent configurations) ====================
-- ClientConfig, AgentBehavior and KeyValue come from the 002 block. The agent-configuration
-- plug-in saves more of a configuration (owner, revision, tenant, guid) and keeps agent-setting
-- types as numbers (002 inserts them as number literals too).
CREATE TABLE Tenant (
    Tenant_Idn serial PRIMARY KEY,
    Name varchar(255),
    UniqueId varchar(64)
);

ALTER TABLE ClientConfig
    ADD COLUMN IF NOT EXISTS LinuxPrerequisitesLocation varchar(255),
    ADD COLUMN IF NOT EXISTS Tenant_Idn int CONSTRAINT R_Tenant REFERENCES Tenant (Tenant_Idn),
    ADD COLUMN IF NOT EXISTS Revision int NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS LastSavedDate timestamp,
    ADD COLUMN IF NOT EXISTS LastSavedBy varchar(255),
    ADD COLUMN IF NOT EXISTS ConsoleUser_Idn int,
    ADD COLUMN IF NOT EXISTS Guid varchar(255);

ALTER TABLE AgentBehavior ALTER COLUMN BehaviorType TYPE int USING BehaviorType::int;

-- Devices assigned to an agent configuration (ClientCfgComputer_V adds what the agents report).
CREATE TABLE ClientCfgComputer (
    ClientConfig_Idn int REFERENCES ClientConfig (ClientConfig_Idn) ON DELETE CASCADE,
    Computer_Idn int,
    ReportedName varchar(255),
    ReportedVersion varchar(64),
    MarkedForUpgrade int DEFAULT 0
);
CREATE VIEW ClientCfgComputer_V AS SELECT * FROM ClientCfgComputer;

-- What the device list of a configuration shows (DeviceConfigAssignment.GetAssignedDevices).
ALTER TABLE Computer ADD COLUMN IF NOT EXISTS PrimaryOwner varchar(255), ADD COLUMN IF NOT EXISTS HWMonitoringType int;
ALTER TABLE Operating_System ADD COLUMN IF NOT EXISTS OSTYPE varchar(255);
ALTER TABLE CyviVia ADD COLUMN IF NOT EXISTS TargetAgentVer varchar(64), ADD COLUMN IF NOT EXISTS AgentVersion varchar(64);

-- Portal (desktop manager) configurations; Notes tells the base configuration ("Base") from copies.
CREATE TABLE CM_CONFIG (
    CM_CONFIG_Idn serial PRIMARY KEY,
    Name varchar(255),
    Description varchar(255),
    AddLinkToDesktop int DEFAULT 0,
    AddLinkToStartMenu int DEFAULT 0,
    AddLinkToLDProgramGroup int DEFAULT 0,
    ClientCfgXML text,
    Notes text,
    Guid varchar(255),
    ConsoleUser_Idn int,
    LastSavedBy varchar(255),
    LastSavedDate timestamp,
    Revision int DEFAULT 0
);

-- The console's audit trail.
CREATE TABLE AuditTrail (
    AuditTrail_Idn serial PRIMARY KEY,
    UserName varchar(255),
    MachineName varchar(255),
    Area varchar(255),
    EventName varchar(255),
    ItemName varchar(255),
    OldValue varchar(255),
    NewValue varchar(255),
    SubOperations text,
    CoreName varchar(255),
    EventTime timestamp
);

-- Rights of console users other than the administrator (console user 1).
CREATE TABLE ConsoleUserRight (
    ConsoleUser_Idn int,
    RightName varchar(64)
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
    Vendor varchar(255),
    ProductName varchar(255),
    Version varchar(255)
);
CREATE TABLE SLM_ComputerGroup (
    SLM_ComputerGroup_Idn serial PRIMARY KEY,
    GroupName varchar(255)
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
    Vul_ID varchar(255),
    SuiteName varchar(255),
    Version varchar(255)
);
-- ==================== end of 003_DorteRen / 007_DorteRenERP ====================

-- ==================== 004_CyviViaReportingServices (CyviVia.ReportingServices and the suite classes it calls) ====================
-- Report as the reporting services read and write it: the layout is the report viewer's document
-- (bytes), the chart type is kept as text ("1", "2", "Bar2D", "Pie2D"); a new report is not canned,
-- not synchronised, at revision 0, with a new Guid.
ALTER TABLE Report ALTER COLUMN Layout TYPE bytea USING convert_to(Layout, 'UTF8');
ALTER TABLE Report ALTER COLUMN ChartType TYPE varchar(50);
ALTER TABLE Report ALTER COLUMN IsCanned SET DEFAULT 0;
ALTER TABLE Report ADD COLUMN ReportType int;
ALTER TABLE Report ADD COLUMN SyncEnabled int NOT NULL DEFAULT 0;
ALTER TABLE Report ADD COLUMN Guid varchar(64) NOT NULL DEFAULT gen_random_uuid()::text;
ALTER TABLE Report ADD COLUMN LastSavedDate timestamp;
ALTER TABLE Report ADD COLUMN SourceCore varchar(255);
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
    Name varchar(255),
    Description text,
    StartTime timestamp,
    Type varchar(50),
    ScheduleType varchar(50),
    UserName varchar(255),
    RunMode varchar(50)
);

-- The columns of a saved query, in order: "Table.Column", its alias and its sort position.
CREATE TABLE QueryColumn (
    QueryColumn_Idn serial PRIMARY KEY,
    Query_Idn int,
    ColumnOrder int,
    ColumnName varchar(255),
    Alias varchar(255),
    SortOrder int
);

-- Changes waiting to be copied to the other cores.
CREATE TABLE CoreSyncRequest (
    CoreSyncRequest_Idn serial PRIMARY KEY,
    ObjectType varchar(255),
    ObjectGuid varchar(64),
    Action varchar(20),
    RequestTime timestamp
);
-- ==================== end of 004_CyviViaReportingServices ====================

-- ==================== 006_DorteRenERP / 007_DorteRenERP (ERP console, SLM reports) ====================
-- Include/exclude lists: the values of a list's attribute, and which of them a list includes (1) or excludes (0).
CREATE TABLE MP_IEValues (
    MP_IEValues_Idn serial PRIMARY KEY,
    MP_IEAttrs_Idn int,
    Value varchar(255)
);
CREATE TABLE MP_IncExcMembers (
    IncExcIdn int,
    MP_IEValues_Idn int,
    Included int
);
-- Power Sort: the attributes with a sort order, each with its own table of (SortValue, OrderIdn).
CREATE TABLE MP_SortAttrs (
    Attribute varchar(255),
    TableName varchar(255)
);
CREATE TABLE MP_Sort_OSName (
    SortValue varchar(255),
    OrderIdn int
);
-- Scheduled tasks the console monitors (TaskType 0: a task of LD_TASK).
CREATE TABLE MP_MonitorTask (
    MP_MonitorTask_Idn serial PRIMARY KEY,
    TaskIdn int,
    TaskName varchar(255),
    TaskType int
);
-- Columns the console's SQL needs on tables of the 002 block: the report type is stored by name
-- ('TEXT', 'QUERY', 'SUMMARY'); saved-report options are text; group memberships name the report
-- and the console user.
ALTER TABLE MP_Report ALTER COLUMN Type TYPE varchar(255);
ALTER TABLE DPIReportList ALTER COLUMN Options TYPE text;
ALTER TABLE MP_Reports_Members ADD COLUMN ReportIdn int;
ALTER TABLE CustomGroupConsoleUser ADD COLUMN CustomGroup_Idn int;
ALTER TABLE CustomGroupConsoleUser ADD COLUMN Member_Idn int;
-- ==================== end of 006_DorteRenERP / 007_DorteRenERP ====================
