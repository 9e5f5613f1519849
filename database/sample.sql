-- Sample rows for trying the jobs by hand: scripts/db.sh start --sample (or reset --sample).
-- A few managed computers with their inventory, the inventory metadata that describes it, a console
-- user, an organisation tree (business units), saved queries, report definitions and settings.
-- MP_Activation stays empty: nothing is licensed.

-- ==================== 002_DorteRen ====================
INSERT INTO METASYSTEMS (METASYSTEMS_IDN, SYSTEM_IDN, MDVERSION, MDMODIFIED) VALUES (0, 0, '10.0.0', localtimestamp);

INSERT INTO Computer (Computer_Idn, DeviceId, DeviceName, DisplayName, Type, LoginName, LastUpdInvSvr) VALUES
    (1, '{6F9619FF-8B86-D011-B42D-00C04FC964F1}', 'WS-ALPHA', 'WS-ALPHA', 'Workstation', 'alice', localtimestamp),
    (2, '{6F9619FF-8B86-D011-B42D-00C04FC964F2}', 'WS-BRAVO', 'WS-BRAVO', 'Workstation', 'bob', localtimestamp),
    (3, '{6F9619FF-8B86-D011-B42D-00C04FC964F3}', 'SRV-CORE', 'SRV-CORE', 'Server', 'admin', localtimestamp),
    (4, 'Unassigned', 'LAPTOP-NEW', 'LAPTOP-NEW', 'Workstation', NULL, NULL);
INSERT INTO Operating_System (Computer_Idn, Name, Version) VALUES
    (1, 'Windows 10 Enterprise', '10.0.19045'), (2, 'Windows 11 Pro', '10.0.22631'), (3, 'Windows Server 2019', '10.0.17763');
INSERT INTO NetworkSoftware (NetworkSoftware_Idn, Computer_Idn) VALUES (1, 1), (2, 2), (3, 3);
INSERT INTO TCP (Computer_Idn, NetworkSoftware_Idn, Address, SubnetMask, HostName) VALUES
    (1, 1, '10.0.0.11', '255.255.255.0', 'ws-alpha'), (2, 2, '10.0.0.12', '255.255.255.0', 'ws-bravo'),
    (3, 3, '10.0.0.2', '255.255.255.0', 'srv-core');

-- Metadata: Computer > OS, Computer > Network > TCPIP; attribute types are SingleDatabase.ATTR_TYPE (4 = VARCHAR, 2 = DATETIME).
INSERT INTO METAOBJECTS (METAOBJECTS_IDN, OBJECTNAME, OBJTYPE, INVDATA, RELTBL, TBLRESET, DEF, ENU) VALUES
    (1, 'Computer', 0, 1, 0, 0, 'Computer', 'Computer'),
    (2, 'OS', 0, 1, 0, 0, 'OS', 'OS'),
    (3, 'Network', 0, 1, 0, 0, 'Network', 'Network'),
    (4, 'TCPIP', 0, 1, 0, 0, 'TCPIP', 'TCPIP');
INSERT INTO METAOBJRELATIONS (METAOBJRELATIONS_IDN, PARENTREL_IDN, METAOBJECTS_IDN, BITMAP) VALUES
    (1, 0, 1, 'computer.bmp'), (2, 1, 2, 'os.bmp'), (3, 1, 3, 'network.bmp'), (4, 3, 4, 'tcpip.bmp');
INSERT INTO METAATTRIBUTES (METAATTRIBUTES_IDN, ATTRNAME, LENGTH, DATATYPE, DISPLAYMASK, DEF, ENU) VALUES
    (1, 'DeviceName', 255, 4, NULL, 'Device Name', 'Device Name'),
    (2, 'DisplayName', 255, 4, NULL, 'Display Name', 'Display Name'),
    (3, 'Type', 255, 4, NULL, 'Type', 'Type'),
    (4, 'LoginName', 255, 4, NULL, 'Login Name', 'Login Name'),
    (5, 'LastUpdInvSvr', 8, 2, NULL, 'Last Update by Inventory Server', 'Last Update by Inventory Server'),
    (6, 'Name', 255, 4, NULL, 'Name', 'Name'),
    (7, 'Version', 255, 4, NULL, 'Version', 'Version'),
    (8, 'Address', 255, 4, NULL, 'Address', 'Address'),
    (9, 'SubnetMask', 255, 4, NULL, 'Subnet Mask', 'Subnet Mask'),
    (10, 'HostName', 255, 4, NULL, 'Host Name', 'Host Name');
INSERT INTO METAOBJATTRRELATIONS (METAOBJATTRRELATIONS_IDN, METAATTRIBUTES_IDN, METAOBJRELATIONS_IDN, TABLENAME, PARENTTABLE, PKEY, DISPORDER, SCAN, ROLLUP, TRACKHIST, IDENTITYATTRIBUTE, RELATIONSHIPTYPE, REQUIREDATTR, ISKEY) VALUES
    (1, 1, 1, 'Computer', NULL, 0, 1, 1, 1, 0, 0, 0, 0, 1),
    (2, 2, 1, 'Computer', NULL, 0, 2, 1, 1, 0, 0, 0, 0, 0),
    (3, 3, 1, 'Computer', NULL, 0, 3, 1, 1, 0, 0, 0, 0, 0),
    (4, 4, 1, 'Computer', NULL, 0, 4, 1, 1, 0, 0, 0, 0, 0),
    (5, 5, 1, 'Computer', NULL, 0, 5, 1, 1, 0, 0, 0, 0, 0),
    (6, 6, 2, 'Operating_System', 'Computer', 0, 1, 1, 1, 0, 0, 0, 0, 1),
    (7, 7, 2, 'Operating_System', 'Computer', 0, 2, 1, 1, 0, 0, 0, 0, 0),
    (8, 8, 4, 'TCP', 'NetworkSoftware', 0, 1, 1, 1, 0, 0, 0, 0, 1),
    (9, 9, 4, 'TCP', 'NetworkSoftware', 0, 2, 1, 1, 0, 0, 0, 0, 0),
    (10, 10, 4, 'TCP', 'NetworkSoftware', 0, 3, 1, 1, 0, 0, 0, 0, 0);

-- A console user with the core's default scope of all machines (looked up by this name).
INSERT INTO Scope (Scope_Idn, Name, Description, ScopeType, BNF, ParentScope_Idn) VALUES
    (1, 'Default All Machines Scope', 'Every managed computer', 0, NULL, 0);
INSERT INTO ScopeComputer (Scope_Idn, Computer_Idn) VALUES (1, 1), (1, 2), (1, 3);
INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Name, Email, Rights, Scope_Idn) VALUES
    (1, 'CORE\Administrator', 'Administrator', 'admin@localhost', -1, 1);
INSERT INTO ConsoleUserScope (ConsoleUser_Idn, Scope_Idn) VALUES (1, 1);

-- Device groups and saved queries.
INSERT INTO CustomGroup (CustomGroup_Idn, Name, Type, ParentCustomGroup_Idn, ConsoleUser_Idn, Publish, ReadOnly) VALUES
    (1, 'Workstations', 0, 0, 1, 1, 0), (2, 'Queries', 1, 0, 1, 1, 0);
INSERT INTO CustomGroupComputer (CustomGroup_Idn, Member_Idn) VALUES (1, 1), (1, 2);
INSERT INTO Query (Query_Idn, ConsoleUser_Idn, QueryType, Name, Filter, QuerySQL) VALUES
    (1, 1, 0, 'All workstations', '"Computer"."Type" = "Workstation"', 'SELECT Computer_Idn FROM Computer WHERE Type = ''Workstation'''),
    (2, 1, 0, 'All servers', '"Computer"."Type" = "Server"', 'SELECT Computer_Idn FROM Computer WHERE Type = ''Server''');
INSERT INTO QueryFields (Query_Idn, BNFFields, DispName, Qualifier) VALUES
    (1, 'Computer.Device Name', 'Device Name', NULL), (1, 'Computer.OS.Name', 'OS Name', NULL),
    (2, 'Computer.Device Name', 'Device Name', NULL);
INSERT INTO QuerySort (Query_Idn, BNFSort) VALUES (1, 'Computer.Device Name'), (2, 'Computer.Device Name');
INSERT INTO QueryColumn (Query_Idn, ColumnOrder, ColumnName, Alias, SortOrder) VALUES
    (1, 1, 'Computer."Device Name"', 'Device Name', 1), (1, 2, 'Computer.OS."Name"', 'OS Name', NULL),
    (2, 1, 'Computer."Device Name"', 'Device Name', 1);
INSERT INTO CustomGroupQuery (CustomGroup_Idn, Member_Idn) VALUES (2, 1), (2, 2);
INSERT INTO MP_Query (MP_Query_Idn, Name, QueryString) VALUES
    (1, 'Network devices', 'SELECT MP_AC_Devices_Idn FROM MP_AC_Devices');
INSERT INTO MP_AC_Devices (MP_AC_Devices_Idn, DeviceName) VALUES (1, 'SWITCH-01'), (2, 'PRINTER-01');

-- Organisation (business units): one org type with two levels.
INSERT INTO MP_BU_OrgType (MP_BU_OrgType_Idn, TypeName) VALUES (1, 'Company');
INSERT INTO MP_BU_Levels (MP_BU_Levels_Idn, MP_BU_OrgType_Idn, LevelA, LevelName) VALUES (1, 1, 1, 'Division'), (2, 1, 2, 'Department');
INSERT INTO MP_BU_Fields (MP_BU_Fields_Idn, MP_BU_OrgType_Idn, FieldName, MP_BU_Type) VALUES (1, 1, 'Computer.Login Name', 0);
INSERT INTO MP_BU_Maps (MP_BU_Maps_Idn, MP_BU_Levels_Idn, MP_BU_OrgType_Idn, BUName, Parent_Idn, Imported) VALUES
    (1, 1, 1, 'Engineering', 0, 0), (2, 2, 1, 'Development', 1, 0), (3, 2, 1, 'Operations', 1, 0), (4, 1, 1, 'Sales', 0, 0);
INSERT INTO MP_BU_Map_Values (MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value) VALUES (1, 2, 'alice'), (2, 3, 'admin'), (3, 4, 'bob');

-- Reports.
INSERT INTO DPIReportType (ReportTypeIdn, Name) VALUES (1, 'Inventory'), (2, 'Licensing');
INSERT INTO DPIReportList (ReportIdn, ReportTypeIdn, ReportName, Description, URL, Options) VALUES
    (1, 1, 'Computer list', 'Every managed computer', 'MP_Report_Wrapper.aspx?cr=1', NULL),
    (2, 1, 'Operating systems', 'Computers by operating system', 'MP_Report_Wrapper.aspx?cr=2', NULL);
INSERT INTO MP_Report (MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) VALUES
    (1, '{0B1E3C2A-0000-4000-8000-000000000001}', 'ERP', 'Inventory', 'Computer list', 'Every managed computer', 'MP_Report_Wrapper.aspx?cr=[ID]', NULL, 'TEXT',
     '<REPORTS NAME="Computer list" PRODUCT="ERP" SUBGROUP="Inventory" DESCRIPTION="Every managed computer" URL="MP_Report_Wrapper.aspx?cr=[ID]"><REPORT TYPE="TEXT"><REPORTTITLE>Computer list</REPORTTITLE><PAGETITLE>Computer list</PAGETITLE><SHOWDATE>false</SHOWDATE><DISPLAYTOTALS>false</DISPLAYTOTALS><FIELD>Computer."Device Name"</FIELD><FIELD>Computer."Type"</FIELD><FIELD>Computer.OS."Name"</FIELD><COLUMNHDR>Device Name</COLUMNHDR><COLUMNHDR>Type</COLUMNHDR><COLUMNHDR>Operating System</COLUMNHDR><SORT>Computer."Device Name"</SORT></REPORT><REPORT TYPE="DETAIL"><WHERE>SELECT A0.DeviceName AS "Device Name", T.Address AS "IP Address", T.HostName AS "Host Name" FROM Computer A0, TCP T WHERE A0.Computer_Idn = T.Computer_Idn ORDER BY A0.DeviceName</WHERE></REPORT></REPORTS>', 'Device name, type and operating system'),
    -- the totals format: one row per operating system with the count of its computers (under it, its computers)
    (2, '{0B1E3C2A-0000-4000-8000-000000000002}', 'ERP', 'Inventory', 'Operating systems', 'Computers by operating system', 'MP_Report_Wrapper.aspx?cr=[ID]', NULL, 'TEXT',
     '<REPORTS NAME="Operating systems" PRODUCT="ERP" SUBGROUP="Inventory" DESCRIPTION="Computers by operating system" URL="MP_Report_Wrapper.aspx?cr=[ID]"><REPORT TYPE="TEXT"><REPORTTITLE>Operating systems</REPORTTITLE><PAGETITLE>Operating systems</PAGETITLE><SHOWDATE>false</SHOWDATE><DISPLAYTOTALS>true</DISPLAYTOTALS><ADDTOTALS>true</ADDTOTALS><FIELD>Computer.OS."Name"</FIELD><FIELD>Computer."Device Name"</FIELD><COLUMNHDR>Operating System</COLUMNHDR><COLUMNHDR>Device Name</COLUMNHDR><SORT>Computer.OS."Name"</SORT></REPORT><REPORT TYPE="DETAIL"><WHERE>SELECT B.Name AS "Operating System", A0.DeviceName AS "Device Name" FROM Computer A0, Operating_System B WHERE A0.Computer_Idn = B.Computer_Idn ORDER BY B.Name, A0.DeviceName</WHERE></REPORT></REPORTS>', 'Count of computers per operating system');

-- Settings: mail goes to the SMTP sink, started with "scripts/smtpsink.sh start 587" (MPEmail sends only to
-- ports 25, 465 and 587, and Mono's SmtpClient refuses the default credentials that port 25 asks for).
INSERT INTO MP_Configuration (Name, Value) VALUES
    ('ERP_SMTPSERVER', '127.0.0.1'), ('ERP_SMTPPORT', '587'), ('ERP_SMTPSSL', '0'),
    ('ERP_SMTPFROM', 'reports@localhost'), ('ERP_SMTPUSER', ''), ('ERP_SMTPLOGIN', '0'), ('ERP_SMTPPASSWORD', '');
INSERT INTO MP_Tokens (MP_Tokens_Idn, TName, Title, Value) VALUES (1, 'COMPANY', 'Company name', 'Example Company');

-- ==================== end of 002_DorteRen ====================

-- ==================== 006_DorteRenERP (ERP console) ====================
-- Rights: role "ERP administrators" (a custom group of type 19) holds view, edit and deploy on the
-- ERP console's permission definition (1000003); CORE\Administrator is in it, CORE\Guest is not.
INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Name, Email, Rights, Scope_Idn) VALUES
    (2, 'CORE\Guest', 'Guest', 'guest@localhost', 0, 1);
INSERT INTO LDRight (LDRight_Idn, Id) VALUES (1, 0), (2, 1), (3, 2);
INSERT INTO PermissionGroup (PermissionGroup_Idn, Id, Name) VALUES (1, 1000000, 'Data Analytics');
INSERT INTO PermissionDefinition (PermissionDefinition_Idn, Id, Name, PermissionGroup_Idn) VALUES
    (1, 1000003, 'Executive Report Pack Administration', 1);
INSERT INTO Permission (Permission_Idn, PermissionDefinition_Idn) VALUES (1, 1);
INSERT INTO PermissionRight (Permission_Idn, LDRight_Idn) VALUES (1, 1), (1, 2), (1, 3);
INSERT INTO CustomGroup (CustomGroup_Idn, Name, Type, ParentCustomGroup_Idn, ConsoleUser_Idn, Publish, ReadOnly) VALUES
    (10, 'ERP administrators', 19, 0, 1, 0, 1);
INSERT INTO CustomGroupPermission (CustomGroup_Idn, Member_Idn) VALUES (10, 1);
INSERT INTO CustomGroupConsoleUser (CustomGroup_Idn, Member_Idn) VALUES (10, 1);

-- Run Reports: a report of the user's own and an empty user group.
INSERT INTO MP_Report (MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) VALUES
    (3, '{0B1E3C2A-0000-4000-8000-000000000003}', 'User', '', 'My workstations', 'Workstations and their users', 'Report_Wrapper_Frame.aspx?cr=[ID]', '', 'TEXT',
     '<REPORTS NAME="My workstations" PRODUCT="User" SUBGROUP="" DESCRIPTION="Workstations and their users" URL="Report_Wrapper_Frame.aspx?cr=[ID]" SAMPLEURL="" TYPE="TEXT" SUMMARY="0"><REPORT TYPE="TEXT"><REPORTTITLE>My workstations</REPORTTITLE><PAGETITLE>My workstations</PAGETITLE><DISPLAYTOTALS>false</DISPLAYTOTALS><WHERE>"Computer"."Type" = "Workstation"</WHERE><LDPRODUCT>DS_COMPUTER</LDPRODUCT><FIELD>Computer."Device Name"</FIELD><FIELD>Computer."Login Name"</FIELD><COLUMNHDR CSS="">Device Name</COLUMNHDR><COLUMNHDR CSS="">Login Name</COLUMNHDR><SORT>Computer."Device Name"</SORT></REPORT></REPORTS>', '0'),
    (4, '{0B1E3C2A-0000-4000-8000-000000000004}', 'User', 'Monthly', '', '', '', '', '', '', '0');

-- Manage Reports: an ERP report group (product 7) holding one saved report of report 3, as the web site saves it (the
-- URL of the report's runner, run by MP_Report_Exec.aspx?RunReport=1, and its options: the runner's fields, output
-- file name and type).
INSERT INTO MP_AddOn_Groups (MP_AddOn_Groups_Idn, GroupName, IsDisabled, MP_AddOn_Types_Idn, ParentMP_AddOn_Groups_Idn, Product_Idn, SystemGroup) VALUES
    (20, 'Monthly reports', 0, NULL, NULL, 7, 0);
INSERT INTO MP_ReportList (MP_ReportList_Idn, ReportName, Description, URL, Options, ReportTypeIdn) VALUES
    (1, 'Monthly computer list', 'Every managed computer, mailed monthly', 'http://127.0.0.1:8080/report/mp_report_run.aspx',
     'cr=3&outputType=HTML&outputFormat=GRID&ShowAll=YES&TableAlias=AX&TableName=Computer&ReportType=1&filename=Monthly_computer_list&EmailType=Link&', 1);
INSERT INTO MP_Reports_Members (MP_Addon_Groups_Idn, MP_ReportList_Idn) VALUES (20, 1);

-- Include/Exclude Lists: a list on the computer type.
INSERT INTO MP_IEAttrs (MP_IEAttrs_Idn, TableName, Attribute, SourceTable, SourceColumn) VALUES
    (1, 'MPComputerType', 'Computer.Type', 'Computer', 'Type');
INSERT INTO MP_IncExc (IncExcIdn, IncName, Description, IEAttrsIdn1, IEAttrsIdn2) VALUES
    (1, 'Workstations only', 'Leaves the servers out', 1, NULL);
INSERT INTO MPComputerType (MPComputerType_Idn, Type) VALUES (1, 'Workstation'), (2, 'Server');
INSERT INTO MPIncComputerType (IncExcIdn, MPComputerType_Idn, Type) VALUES (1, 1, 1), (1, 2, 2);

-- Power Sort: operating systems in the order reports list them.
INSERT INTO MP_SortAttrs (Attribute, TableName) VALUES ('Computer.OS.Name', 'MP_Sort_OSName');
INSERT INTO MP_Sort_OSName (SortValue, OrderIdn) VALUES ('Windows Server 2019', 1), ('Windows 11 Pro', 2);

-- Monitor Tasks: two scheduled tasks of the administrator, to drop on the monitored tasks.
INSERT INTO LD_TASK (LD_TASK_IDN, TASK_NAME, Name, CONSOLEUSER_IDN, TASK_STATUS) VALUES
    (1, 'Deploy office suite', 'Deploy office suite', 1, 0),
    (2, 'Inventory scan', 'Inventory scan', 1, 0);

-- Organizations, Scope Synchronization: two scopes of the kinds it reads (ScopeType other than 0 and 1).
INSERT INTO Scope (Scope_Idn, Name, Description, ScopeType, BNF, ParentScope_Idn) VALUES
    (2, 'Head office', 'Computers of the head office', 2, NULL, 0),
    (3, 'Branch offices', 'Computers of the branch offices', 3, NULL, 0);
-- ==================== end of 006_DorteRenERP ====================

-- ==================== 003_DorteRen / 007_DorteRenERP (report web site) ====================
-- Report menu entries: a standard report (option form MP_Report_Wrapper.aspx, runner mp_report_run.aspx, its
-- second REPORT gives the SQL of the child rows shown under each device)
-- and an SLM licence-compliance report computed by the plug-in class DorteRen.ERP.SLMReportByVendor in
-- bin/DorteRenERP.dll (option form Report_Wrapper2.aspx, runner MP_Report_Run2.aspx); the plug-in's rows are
-- also its child rows, related to a row by its first MASTERCHILDCOUNT columns (Group and Vendor).
INSERT INTO MP_Report (MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) VALUES
    (101, '{0B1E3C2A-0000-4000-8000-000000000101}', 'Asset Control', 'Devices', 'Devices by type', 'Every device with its type and login name',
     'MP_Report_Wrapper.aspx?cr=[ID]', 'MP_Report_Wrapper.aspx?cr=101', 'TEXT',
     '<REPORTS NAME="Devices by type" PRODUCT="Asset Control" SUBGROUP="Devices" DESCRIPTION="Every device with its type and login name" URL="MP_Report_Wrapper.aspx?cr=[ID]" TYPE="TEXT"><REPORT TYPE="TEXT"><REPORTTITLE>Devices by type</REPORTTITLE><PAGETITLE>Devices by type</PAGETITLE><SHOWDATE>false</SHOWDATE><DISPLAYTOTALS>false</DISPLAYTOTALS><FIELD>Computer."Device Name"</FIELD><FIELD>Computer."Type"</FIELD><FIELD>Computer."Login Name"</FIELD><COLUMNHDR>Device Name</COLUMNHDR><COLUMNHDR>Type</COLUMNHDR><COLUMNHDR>Login Name</COLUMNHDR><SORT>Computer."Type"</SORT></REPORT><REPORT TYPE="TEXT"><WHERE>SELECT A0.DeviceName AS "Device Name", B.Name AS "Operating System", B.Version FROM Computer A0, Operating_System B WHERE A0.Computer_Idn = B.Computer_Idn ORDER BY A0.DeviceName</WHERE></REPORT></REPORTS>', '0'),
    (102, '{0B1E3C2A-0000-4000-8000-000000000102}', 'ERP', 'Software licences', 'Licence compliance by vendor', 'Installations against licences per vendor',
     'Report_Wrapper_Frame2.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Licence compliance by vendor" PRODUCT="ERP" SUBGROUP="Software licences" DESCRIPTION="Installations against licences per vendor" URL="Report_Wrapper_Frame2.aspx?cr=[ID]"><REPORT TYPE="DETAIL"><REPORTTITLE>Licence compliance by vendor</REPORTTITLE><PAGETITLE>Licence compliance by vendor</PAGETITLE><MASTERCHILDCOUNT>2</MASTERCHILDCOUNT><ISERP>true</ISERP><NODAL>true</NODAL><SHOWDATE>false</SHOWDATE><SHOWDEPART>false</SHOWDEPART><DLLNAME>DorteRenERP</DLLNAME><DLLCLASS>DorteRen.ERP.SLMReportByVendor</DLLCLASS><REPORTRUNFILE>MP_Report_Run2.aspx</REPORTRUNFILE></REPORT></REPORTS>', '0');
-- Software licence compliance (SLM reports): two vendors' products in the catalogue, their licences.
INSERT INTO SLM_Manufacturer (SLM_Manufacturer_Idn, Name) VALUES (1, 'Acme Soft'), (2, 'Globex');
INSERT INTO Product (Product_Idn, Title, Version, Publisher, DADefined, Manufacturer_Idn, Orig_Manufacturer_Idn) VALUES
    (501, 'Acme Office', '2.0', 'Acme Soft', 1, 1, 1),
    (502, 'Globex Draw', '7.1', 'Globex', 1, 2, 2);
INSERT INTO MP_LicSoftware (SoftwareId, Vendor, ProductName, Version) VALUES
    (1, 'Acme Soft', 'Acme Office', '2.0'),
    (2, 'Globex', 'Globex Draw', '7.1');
INSERT INTO SLM_SoftwareLicense (SLM_SoftwareLicense_Idn, Name, PriProdAssociation, Quantity, PurchaseQuantity) VALUES
    (1, 'Acme Office site licence', 501, 5, 5);
-- ==================== end of 003_DorteRen / 007_DorteRenERP ====================

-- ==================== 003_DorteRen (query matrix, device summary, upgrade readiness, dashboard) ====================
-- Console queries counted by the query (matrix) report 103 and listed by its drill-down; the readiness queries of report 105.
INSERT INTO Query (Query_Idn, ConsoleUser_Idn, QueryType, Name, Filter, QuerySQL) VALUES
    (11, 1, 0, 'Workstations', '"Computer"."Type" = "Workstation"', 'SELECT A0.Computer_Idn, A0.DeviceName AS "Device Name" FROM Computer A0 WHERE A0.Type = ''Workstation'''),
    (12, 1, 0, 'Workstations with a login', '"Computer"."Type" = "Workstation" AND "Computer"."Login Name" EXISTS', 'SELECT A0.Computer_Idn, A0.DeviceName AS "Device Name", A0.LoginName AS "Login Name" FROM Computer A0 WHERE A0.Type = ''Workstation'' AND A0.LoginName IS NOT NULL'),
    (13, 1, 0, 'Servers', '"Computer"."Type" = "Server"', 'SELECT A0.Computer_Idn, A0.DeviceName AS "Device Name" FROM Computer A0 WHERE A0.Type = ''Server'''),
    (14, 1, 0, 'Servers with a login', '"Computer"."Type" = "Server" AND "Computer"."Login Name" EXISTS', 'SELECT A0.Computer_Idn, A0.DeviceName AS "Device Name", A0.LoginName AS "Login Name" FROM Computer A0 WHERE A0.Type = ''Server'' AND A0.LoginName IS NOT NULL'),
    (15, 1, 0, 'Readiness: ready', '"Computer"."OS"."Name" LIKE "Windows 11%"', NULL),
    (16, 1, 0, 'Readiness: upgrade', '"Computer"."OS"."Name" LIKE "Windows 10%"', NULL),
    (17, 1, 0, 'Readiness: replace', '"Computer"."OS"."Name" LIKE "Windows Server%"', NULL);
INSERT INTO QueryFields (Query_Idn, BNFFields, DispName, Qualifier) VALUES
    (11, 'Computer.Device Name', 'Device Name', NULL),
    (12, 'Computer.Device Name', 'Device Name', NULL), (12, 'Computer.Login Name', 'Login Name', NULL),
    (13, 'Computer.Device Name', 'Device Name', NULL),
    (14, 'Computer.Device Name', 'Device Name', NULL), (14, 'Computer.Login Name', 'Login Name', NULL),
    (15, 'Computer.Device Name', 'Device Name', NULL), (15, 'Computer.OS.Name', 'OS Name', NULL),
    (16, 'Computer.Device Name', 'Device Name', NULL), (16, 'Computer.OS.Name', 'OS Name', NULL),
    (17, 'Computer.Device Name', 'Device Name', NULL), (17, 'Computer.OS.Name', 'OS Name', NULL);
INSERT INTO QuerySort (Query_Idn, BNFSort) VALUES (15, 'Computer.Device Name'), (16, 'Computer.Device Name'), (17, 'Computer.Device Name');
INSERT INTO QueryColumn (Query_Idn, ColumnOrder, ColumnName, Alias, SortOrder) VALUES
    (11, 1, 'Computer."Device Name"', 'Device Name', NULL),
    (12, 1, 'Computer."Device Name"', 'Device Name', NULL), (12, 2, 'Computer."Login Name"', 'Login Name', NULL),
    (13, 1, 'Computer."Device Name"', 'Device Name', NULL),
    (14, 1, 'Computer."Device Name"', 'Device Name', NULL), (14, 2, 'Computer."Login Name"', 'Login Name', NULL),
    (15, 1, 'Computer."Device Name"', 'Device Name', 1), (15, 2, 'Computer.OS."Name"', 'OS Name', NULL),
    (16, 1, 'Computer."Device Name"', 'Device Name', 1), (16, 2, 'Computer.OS."Name"', 'OS Name', NULL),
    (17, 1, 'Computer."Device Name"', 'Device Name', 1), (17, 2, 'Computer.OS."Name"', 'OS Name', NULL);
-- 103: a query (matrix) report: a summary row over one row per device type; the cells count the devices of a console
-- query, the last column is a VBScript formula over other cells, drawn as a gauge by the script in <Script>.
-- 104: the device summary (search, device list, one device's attributes); 105: upgrade readiness by console query
-- (its WHERE is the SQL of one device's detail, MP_QueryDetail2.aspx?cr=105&Value=<device name>);
-- 106 (named Dashboard): the stored dashboard with a bar chart, a pie chart, a gauge and report 103.
INSERT INTO MP_Report (MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) VALUES
    (103, '{0B1E3C2A-0000-4000-8000-000000000103}', 'Combined', 'Devices', 'Device logins', 'Devices per type and the share with a login',
     'MP_QRFrame.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Device logins" DESCRIPTION="Devices per type and the share with a login" URL="MP_QRFrame.aspx?cr=[ID]"><REPORT TYPE="QUERY"><REPORTTITLE>Devices</REPORTTITLE><SUBTITLE>!SUMMARY</SUBTITLE><REPORTRUNFILE>MP_QueryReport.aspx</REPORTRUNFILE><COLUMNHDR>Devices</COLUMNHDR><COLUMNHDR>With a login</COLUMNHDR><COLUMNHDR>Share with a login</COLUMNHDR><FIELD>SUM</FIELD><FIELD>SUM</FIELD><FIELD>VBS::Round(::Devices::!SUMMARY::2:: / ::Devices::!SUMMARY::1:: * 100)</FIELD><SCRIPT></SCRIPT><SCRIPT></SCRIPT><SCRIPT>Value &amp; " %"</SCRIPT></REPORT>'
     || '<REPORT TYPE="QUERY"><REPORTTITLE>Devices</REPORTTITLE><SUBTITLE>Workstations</SUBTITLE><FIELD>Administrator\Workstations</FIELD><FIELD>Administrator\Workstations with a login</FIELD><FIELD ControlType="GasGauge" CriticalPercent="20" WarningPercent="50" SafePercent="80" Width="96" Height="96">VBS::Round(::Devices::Workstations::2:: / ::Devices::Workstations::1:: * 100)</FIELD></REPORT>'
     || '<REPORT TYPE="QUERY"><REPORTTITLE>Devices</REPORTTITLE><SUBTITLE>Servers</SUBTITLE><FIELD>Administrator\Servers</FIELD><FIELD>Administrator\Servers with a login</FIELD><FIELD ControlType="GasGauge" CriticalPercent="20" WarningPercent="50" SafePercent="80" Width="96" Height="96">VBS::Round(::Devices::Servers::2:: / ::Devices::Servers::1:: * 100)</FIELD></REPORT></REPORTS>', '0'),
    (104, '{0B1E3C2A-0000-4000-8000-000000000104}', 'Asset Control', 'Devices', 'Device summary', 'Find a device and show its inventory',
     'MP_SummaryFrame.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Device summary" DESCRIPTION="Find a device and show its inventory" URL="MP_SummaryFrame.aspx?cr=[ID]"><REPORT TYPE="SUMMARY"><REPORTTITLE>Device</REPORTTITLE><FIELD>Computer."Device Name"</FIELD><FIELD>Computer."Type"</FIELD><FIELD>Computer."Login Name"</FIELD><COLUMNHDR>Device Name</COLUMNHDR><COLUMNHDR>Type</COLUMNHDR><COLUMNHDR>Login Name</COLUMNHDR></REPORT>'
     || '<REPORT TYPE="SUMMARY"><REPORTTITLE>Operating system</REPORTTITLE><FIELD>Computer.OS."Name"</FIELD><FIELD>Computer.OS."Version"</FIELD><COLUMNHDR>Name</COLUMNHDR><COLUMNHDR>Version</COLUMNHDR></REPORT>'
     || '<REPORT TYPE="SUMMARY"><REPORTTITLE>Network</REPORTTITLE><FIELD>Computer.Network.TCPIP."Address"</FIELD><FIELD>Computer.Network.TCPIP."Host Name"</FIELD><COLUMNHDR>IP Address</COLUMNHDR><COLUMNHDR>Host Name</COLUMNHDR></REPORT></REPORTS>', '0'),
    (105, '{0B1E3C2A-0000-4000-8000-000000000105}', 'Combined', 'Devices', 'Upgrade readiness', 'Devices ready, to upgrade or to replace, with the cost',
     'mp_vistareport.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Upgrade readiness" DESCRIPTION="Devices ready, to upgrade or to replace, with the cost" URL="mp_vistareport.aspx?cr=[ID]"><REPORT TYPE="GRAPH"><REPORTTITLE>Upgrade readiness</REPORTTITLE><SUBTITLE>Devices by readiness</SUBTITLE><SORT>Computer."Device Name"</SORT><FIELDMOD></FIELDMOD><FIELDMOD></FIELDMOD><WHERE>SELECT A0.DeviceName AS "Device", B.Name AS "Operating System", B.Version FROM Computer A0, Operating_System B WHERE A0.Computer_Idn = B.Computer_Idn AND A0.DeviceName = ''&lt;COMPUTER&gt;''</WHERE><GOODQUERY>Readiness: ready</GOODQUERY><UPGRADEQUERY>Readiness: upgrade</UPGRADEQUERY><BADQUERY>Readiness: replace</BADQUERY><BADCOST>800</BADCOST></REPORT></REPORTS>', '0'),
    (106, '{0B1E3C2A-0000-4000-8000-000000000106}', 'User', 'Dashboards', 'Dashboard', 'Devices at a glance',
     'Dashboard.aspx', '', 2,
     '<Dashboard><Name value="Devices at a glance" /><Description value="Types, operating systems, logins and the device login report" />'
     || '<SubReport Name="Devices by type" Type="BarChart" Left="0" Top="0" Width="320" Height="220"><ReportValue Sql="SELECT Type, COUNT(*) FROM Computer GROUP BY Type ORDER BY Type" /></SubReport>'
     || '<SubReport Name="Operating systems" Type="PieChart" Left="330" Top="0" Width="320" Height="220"><ReportValue Sql="SELECT Name, COUNT(*) FROM Operating_System GROUP BY Name ORDER BY Name" /></SubReport>'
     || '<SubReport Name="Devices with a login (%)" Type="GasGauge" Left="660" Top="0" Width="180" Height="220"><GasGauge CriticalPercent="20" WarningPercent="50" SafePercent="80" Width="160" Height="160" /><ReportValue Sql="SELECT CAST(100 * COUNT(LoginName) / COUNT(*) AS int) FROM Computer" /></SubReport>'
     || '<SubReport Name="Device logins" Type="Report" Left="0" Top="230" Width="840" Height="320" /></Dashboard>', '0');
-- ==================== end of 003_DorteRen (query matrix, device summary, upgrade readiness, dashboard) ====================

-- ==================== 003_DorteRen (report web site: device groups, add-on log, ROI, patch history) ====================
-- Custom group types by name (SingleDatabase.GetGroupTypeNumber): report results become device groups (type 0).
INSERT INTO CustomGroupTypeEnum (CustomGroupTypeEnum_Idn, Name, Type) VALUES (1, 'Device Group', 0);
-- Report definitions of the ROI report (hourly rate of an administrator) and the patch task history.
INSERT INTO MP_Report (MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) VALUES
    (111, '{0B1E3C2A-0000-4000-8000-000000000111}', 'Asset Control', 'Software distribution', 'Distribution ROI', 'Time and money saved by software distribution',
     'ROI.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Distribution ROI" PRODUCT="Asset Control" SUBGROUP="Software distribution" URL="ROI.aspx?cr=[ID]"><REPORT TYPE="DETAIL"><REPORTTITLE>Distribution ROI</REPORTTITLE><HOURLYRATE>50</HOURLYRATE><SHOWDATE>false</SHOWDATE></REPORT></REPORTS>', '0'),
    (112, '{0B1E3C2A-0000-4000-8000-000000000112}', 'Asset Control', 'Patch', 'Patch task history', 'Outcome of the patch tasks per machine',
     'MP_Rpt_PatchHistory.aspx?cr=[ID]', '', 2,
     '<REPORTS NAME="Patch task history" PRODUCT="Asset Control" SUBGROUP="Patch" URL="MP_Rpt_PatchHistory.aspx?cr=[ID]"><REPORT TYPE="DETAIL"><REPORTTITLE>Patch task history</REPORTTITLE><SHOWDATE>false</SHOWDATE></REPORT></REPORTS>', '0');
-- The add-on log of the database roll-up (DBDR): entries per day.
INSERT INTO MP_AddOn_Log (EntryDate, LogCount, Message, Module, Product) VALUES
    ('2026-11-02 08:00', 12, 'Rolled up WS-ALPHA', 'Rollup', 'DBDR'),
    ('2026-11-03 08:00', 7, 'Rolled up WS-BRAVO', 'Rollup', 'DBDR'),
    ('2026-12-01 08:00', 5, 'Rolled up SRV-CORE', 'Rollup', 'DBDR');
-- A distribution script run on the three computers (two succeeded, one failed), with its ROI times in minutes.
INSERT INTO LD_SCHEDULE_EXE (LD_SCHEDULE_EXE_IDN, EXE_NAME) VALUES (901, 'Execute INI Script');
INSERT INTO LD_TASK_CONFIG (LD_TASK_CONFIG_IDN, CFG_NAME, LD_SCHEDULE_EXE_IDN) VALUES (901, 'Deploy Acme Office', 901);
INSERT INTO LD_TASK (LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, LAST_START, LAST_END) VALUES
    (901, 'Deploy Acme Office', 901, 2, '2026-12-01 09:00', '2026-12-01 09:30');
INSERT INTO LD_TASK_MACHINE (LD_TASK_IDN, COMPUTER_IDN, MAC_STATUS, MAC_RETCODE) VALUES (901, 1, 2, 0), (901, 2, 2, 0), (901, 3, 3, 1);
INSERT INTO MP_ROI (MP_ROI_Idn, CFG_NAME, PkgType, TIME2CREATE, TIME2INSTALL) VALUES (901, 'Deploy Acme Office', 1, 30, 20);
-- A patch task on WS-ALPHA (patched) and WS-BRAVO (failed).
INSERT INTO MP_TaskMachine (Task_Name, Computer_IDN, Vulnerabilities, Last_Start, Last_End, MAC_Status, MAC_RetCode) VALUES
    ('Patch MS26-001', 1, 'MS26-001', '2026-12-02 10:00', '2026-12-02 10:20', 2, 0),
    ('Patch MS26-001', 2, 'MS26-001', '2026-12-02 10:00', '2026-12-02 10:25', 3, 1);
INSERT INTO MP_ComputerPatch (Computer_IDN, Vul_ID, Detected, Patch, PatchDetected, PatchDetectedDate, PatchInstallStatus) VALUES
    (1, 'MS26-001', 1, 'kb5000001.msu', 'Yes', '2026-12-02 10:15', 'Done'),
    (2, 'MS26-001', 1, 'kb5000001.msu', 'No', NULL, 'Failed');
-- ==================== end of 003_DorteRen (report web site: device groups, add-on log, ROI, patch history) ====================

-- ==================== 005_QuameniaManagementSuitePatchAuto (patch-campaign automation) ====================
-- Agent data of WS-ALPHA and WS-BRAVO (owner, OS type, reboot state), their directory entries, two
-- subscribed bulletins with a patch each in custom group 100, a patch-campaign filter, and the patch
-- notification mail settings (to the SMTP sink: scripts/smtpsink.sh start 587).
UPDATE Computer SET QualifiedUser = 'EXAMPLE\' || LoginName WHERE Computer_Idn IN (1, 2, 3);
UPDATE Operating_System SET OSType = Name WHERE Computer_Idn IN (1, 2, 3);
INSERT INTO CyviVia (Computer_Idn, RebootNeeded, FileDate) VALUES (1, 0, localtimestamp), (2, 1, localtimestamp), (3, 0, localtimestamp);
INSERT INTO APM_POLICY_USERS (CANONICAL_NAME, OBJECT_TYPE, USER_NAME) VALUES
    ('example.local/Workstations/WS-BRAVO', 1, 'CN=WS-BRAVO,OU=Workstations,DC=example,DC=local');
INSERT INTO Vulnerability (Name, Vul_ID, Type, Status, Severity, Platform, Category, PublishDate) VALUES
    ('Sample browser update', 'SAMPLE-2026-001', 1, 1, 3, 'Windows', 'Security', localtimestamp - interval '2 days'),
    ('Sample office update', 'SAMPLE-2026-002', 1, 1, 2, 'Windows', 'Security', localtimestamp - interval '1 day');
INSERT INTO Patch (Vulnerability_Idn, Name)
    SELECT Vulnerability_Idn, lower(Vul_ID) || '.msu' FROM Vulnerability WHERE Vul_ID LIKE 'SAMPLE-2026-%';
INSERT INTO CustomGroupVulnerability (CustomGroup_Idn, Member_Idn)
    SELECT 100, Vulnerability_Idn FROM Vulnerability WHERE Vul_ID LIKE 'SAMPLE-2026-%';
INSERT INTO FilterDefinition (Name, IsPatchCampaignFilter, MinimumSeverity, Platform, Category)
    VALUES ('Windows security bulletins', 1, 2, 'Windows', 'Security');
INSERT INTO PatchSettings (Name, Value) VALUES
    ('NotificationSettingsSenderAddress', 'patchautomation@localhost'), ('SMTPServer', '127.0.0.1'), ('SMTPPort', '587'),
    ('NotificationSettingsUseSSL', '0');
-- Tasks are saved without an id: the serial continues after the sample tasks above.
SELECT setval(pg_get_serial_sequence('ld_task', 'ld_task_idn'), (SELECT MAX(LD_TASK_IDN) FROM LD_TASK));
-- ==================== end of 005_QuameniaManagementSuitePatchAuto ====================
