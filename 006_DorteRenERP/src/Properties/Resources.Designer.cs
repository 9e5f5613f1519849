namespace DorteRen.ERP.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Absolute_value_of_two_difference {
            get {
                return ResourceManager.GetString("Absolute_value_of_two_difference", resourceCulture);
            }
        }
        
        internal static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        internal static string Add_Column {
            get {
                return ResourceManager.GetString("Add_Column", resourceCulture);
            }
        }
        
        internal static string Add_Item {
            get {
                return ResourceManager.GetString("Add_Item", resourceCulture);
            }
        }
        
        internal static string Add_List {
            get {
                return ResourceManager.GetString("Add_List", resourceCulture);
            }
        }
        
        internal static string Add_Organization {
            get {
                return ResourceManager.GetString("Add_Organization", resourceCulture);
            }
        }
        
        internal static string Add_Organization_Type {
            get {
                return ResourceManager.GetString("Add_Organization_Type", resourceCulture);
            }
        }
        
        internal static string Add_Row {
            get {
                return ResourceManager.GetString("Add_Row", resourceCulture);
            }
        }
        
        internal static string Add_two_fields {
            get {
                return ResourceManager.GetString("Add_two_fields", resourceCulture);
            }
        }
        
        internal static string Add_Value {
            get {
                return ResourceManager.GetString("Add_Value", resourceCulture);
            }
        }
        
        internal static string Added_org_unit {
            get {
                return ResourceManager.GetString("Added_org_unit", resourceCulture);
            }
        }
        
        internal static string Added_org_unit1 {
            get {
                return ResourceManager.GetString("Added_org_unit1", resourceCulture);
            }
        }
        
        internal static string Added_value {
            get {
                return ResourceManager.GetString("Added_value", resourceCulture);
            }
        }
        
        internal static string Added_value1 {
            get {
                return ResourceManager.GetString("Added_value1", resourceCulture);
            }
        }
        
        internal static string Adjust_cell_formulas {
            get {
                return ResourceManager.GetString("Adjust_cell_formulas", resourceCulture);
            }
        }
        
        internal static string Adjust_formulas {
            get {
                return ResourceManager.GetString("Adjust_formulas", resourceCulture);
            }
        }
        
        internal static string Advanced {
            get {
                return ResourceManager.GetString("Advanced", resourceCulture);
            }
        }
        
        internal static string Advanced_Edit_Report {
            get {
                return ResourceManager.GetString("Advanced_Edit_Report", resourceCulture);
            }
        }
        
        internal static string All_Reports {
            get {
                return ResourceManager.GetString("All_Reports", resourceCulture);
            }
        }
        
        internal static string Allow_Power_Sort {
            get {
                return ResourceManager.GetString("Allow_Power_Sort", resourceCulture);
            }
        }
        
        internal static string Allow_reschedule_of_failed {
            get {
                return ResourceManager.GetString("Allow_reschedule_of_failed", resourceCulture);
            }
        }
        
        internal static string Alternative_Price {
            get {
                return ResourceManager.GetString("Alternative_Price", resourceCulture);
            }
        }
        
        internal static string Always {
            get {
                return ResourceManager.GetString("Always", resourceCulture);
            }
        }
        
        internal static string An_organization_of_that_name {
            get {
                return ResourceManager.GetString("An_organization_of_that_name", resourceCulture);
            }
        }
        
        internal static string AssetControl {
            get {
                return ResourceManager.GetString("AssetControl", resourceCulture);
            }
        }
        
        internal static string Attribute {
            get {
                return ResourceManager.GetString("Attribute", resourceCulture);
            }
        }
        
        internal static string Attribute1 {
            get {
                return ResourceManager.GetString("Attribute1", resourceCulture);
            }
        }
        
        internal static string Attributes {
            get {
                return ResourceManager.GetString("Attributes", resourceCulture);
            }
        }
        
        internal static string Available_Values {
            get {
                return ResourceManager.GetString("Available_Values", resourceCulture);
            }
        }
        
        internal static string Available_Values1 {
            get {
                return ResourceManager.GetString("Available_Values1", resourceCulture);
            }
        }
        
        internal static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        internal static string Base_on_computer_location {
            get {
                return ResourceManager.GetString("Base_on_computer_location", resourceCulture);
            }
        }
        
        internal static string Base_on_user_location {
            get {
                return ResourceManager.GetString("Base_on_user_location", resourceCulture);
            }
        }
        
        internal static string Build_SQL {
            get {
                return ResourceManager.GetString("Build_SQL", resourceCulture);
            }
        }
        
        internal static string Build_where_statement {
            get {
                return ResourceManager.GetString("Build_where_statement", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string Cancelled_by_user {
            get {
                return ResourceManager.GetString("Cancelled_by_user", resourceCulture);
            }
        }
        
        internal static string Cannot_delete {
            get {
                return ResourceManager.GetString("Cannot_delete", resourceCulture);
            }
        }
        
        internal static string Cannot_Rename {
            get {
                return ResourceManager.GetString("Cannot_Rename", resourceCulture);
            }
        }
        
        internal static string Change_Attribute {
            get {
                return ResourceManager.GetString("Change_Attribute", resourceCulture);
            }
        }
        
        internal static string Changing_the_attribute_will {
            get {
                return ResourceManager.GetString("Changing_the_attribute_will", resourceCulture);
            }
        }
        
        internal static string Combined {
            get {
                return ResourceManager.GetString("Combined", resourceCulture);
            }
        }
        
        internal static string Container_to_start_importing {
            get {
                return ResourceManager.GetString("Container_to_start_importing", resourceCulture);
            }
        }
        
        internal static string Copy_from_an_existing_report {
            get {
                return ResourceManager.GetString("Copy_from_an_existing_report", resourceCulture);
            }
        }
        
        internal static string Copy_List {
            get {
                return ResourceManager.GetString("Copy_List", resourceCulture);
            }
        }
        
        internal static string Copy_of {
            get {
                return ResourceManager.GetString("Copy_of", resourceCulture);
            }
        }
        
        internal static string Copy_Report {
            get {
                return ResourceManager.GetString("Copy_Report", resourceCulture);
            }
        }
        
        internal static string Core_Server {
            get {
                return ResourceManager.GetString("Core_Server", resourceCulture);
            }
        }
        
        internal static string Core_Server1 {
            get {
                return ResourceManager.GetString("Core_Server1", resourceCulture);
            }
        }
        
        internal static string Cost {
            get {
                return ResourceManager.GetString("Cost", resourceCulture);
            }
        }
        
        internal static string Cost_per_unit {
            get {
                return ResourceManager.GetString("Cost_per_unit", resourceCulture);
            }
        }
        
        internal static string Cost_to_replace {
            get {
                return ResourceManager.GetString("Cost_to_replace", resourceCulture);
            }
        }
        
        internal static string Could_not_add {
            get {
                return ResourceManager.GetString("Could_not_add", resourceCulture);
            }
        }
        
        internal static string Could_not_add_as_an_org_type {
            get {
                return ResourceManager.GetString("Could_not_add_as_an_org_type", resourceCulture);
            }
        }
        
        internal static string Could_not_add_as_an_org_type1 {
            get {
                return ResourceManager.GetString("Could_not_add_as_an_org_type1", resourceCulture);
            }
        }
        
        internal static string Could_not_add_attribute_for {
            get {
                return ResourceManager.GetString("Could_not_add_attribute_for", resourceCulture);
            }
        }
        
        internal static string Could_not_add_attribute_for1 {
            get {
                return ResourceManager.GetString("Could_not_add_attribute_for1", resourceCulture);
            }
        }
        
        internal static string Could_not_add_item {
            get {
                return ResourceManager.GetString("Could_not_add_item", resourceCulture);
            }
        }
        
        internal static string Could_not_add_item1 {
            get {
                return ResourceManager.GetString("Could_not_add_item1", resourceCulture);
            }
        }
        
        internal static string Could_not_add_org_unit {
            get {
                return ResourceManager.GetString("Could_not_add_org_unit", resourceCulture);
            }
        }
        
        internal static string Could_not_add_report_to {
            get {
                return ResourceManager.GetString("Could_not_add_report_to", resourceCulture);
            }
        }
        
        internal static string Could_not_add_value {
            get {
                return ResourceManager.GetString("Could_not_add_value", resourceCulture);
            }
        }
        
        internal static string Could_not_add_value1 {
            get {
                return ResourceManager.GetString("Could_not_add_value1", resourceCulture);
            }
        }
        
        internal static string Could_not_connect {
            get {
                return ResourceManager.GetString("Could_not_connect", resourceCulture);
            }
        }
        
        internal static string Could_not_connect_to_database {
            get {
                return ResourceManager.GetString("Could_not_connect_to_database", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_mappings_that {
            get {
                return ResourceManager.GetString("Could_not_delete_mappings_that", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_mappings_that1 {
            get {
                return ResourceManager.GetString("Could_not_delete_mappings_that1", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_org_type {
            get {
                return ResourceManager.GetString("Could_not_delete_org_type", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_report {
            get {
                return ResourceManager.GetString("Could_not_delete_report", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_the_list {
            get {
                return ResourceManager.GetString("Could_not_delete_the_list", resourceCulture);
            }
        }
        
        internal static string Could_not_delete_values_for_org {
            get {
                return ResourceManager.GetString("Could_not_delete_values_for_org", resourceCulture);
            }
        }
        
        internal static string Could_not_find_report_data_to {
            get {
                return ResourceManager.GetString("Could_not_find_report_data_to", resourceCulture);
            }
        }
        
        internal static string Could_not_load_query {
            get {
                return ResourceManager.GetString("Could_not_load_query", resourceCulture);
            }
        }
        
        internal static string Could_not_load_sort_values {
            get {
                return ResourceManager.GetString("Could_not_load_sort_values", resourceCulture);
            }
        }
        
        internal static string Could_not_move_report {
            get {
                return ResourceManager.GetString("Could_not_move_report", resourceCulture);
            }
        }
        
        internal static string Could_not_remove_report {
            get {
                return ResourceManager.GetString("Could_not_remove_report", resourceCulture);
            }
        }
        
        internal static string Could_not_save_report_Error {
            get {
                return ResourceManager.GetString("Could_not_save_report_Error", resourceCulture);
            }
        }
        
        internal static string Could_not_set_new_attribute_for {
            get {
                return ResourceManager.GetString("Could_not_set_new_attribute_for", resourceCulture);
            }
        }
        
        internal static string Could_not_stop_services_after {
            get {
                return ResourceManager.GetString("Could_not_stop_services_after", resourceCulture);
            }
        }
        
        internal static string Create_from_an_existing_query {
            get {
                return ResourceManager.GetString("Create_from_an_existing_query", resourceCulture);
            }
        }
        
        internal static string Create_Group {
            get {
                return ResourceManager.GetString("Create_Group", resourceCulture);
            }
        }
        
        internal static string Create_mapping_rule {
            get {
                return ResourceManager.GetString("Create_mapping_rule", resourceCulture);
            }
        }
        
        internal static string Create_new_report {
            get {
                return ResourceManager.GetString("Create_new_report", resourceCulture);
            }
        }
        
        internal static string Create_Report {
            get {
                return ResourceManager.GetString("Create_Report", resourceCulture);
            }
        }
        
        internal static string Create_sections_for_your_report {
            get {
                return ResourceManager.GetString("Create_sections_for_your_report", resourceCulture);
            }
        }
        
        internal static string CSS_Class {
            get {
                return ResourceManager.GetString("CSS_Class", resourceCulture);
            }
        }
        
        internal static string Css_Class1 {
            get {
                return ResourceManager.GetString("Css_Class1", resourceCulture);
            }
        }
        
        internal static string Cut {
            get {
                return ResourceManager.GetString("Cut", resourceCulture);
            }
        }
        
        internal static string Data_Column {
            get {
                return ResourceManager.GetString("Data_Column", resourceCulture);
            }
        }
        
        internal static string Data_Row {
            get {
                return ResourceManager.GetString("Data_Row", resourceCulture);
            }
        }
        
        internal static string Data_Translation_Services_Real {
            get {
                return ResourceManager.GetString("Data_Translation_Services_Real", resourceCulture);
            }
        }
        
        internal static string Database_Name {
            get {
                return ResourceManager.GetString("Database_Name", resourceCulture);
            }
        }
        
        internal static string Database_Password {
            get {
                return ResourceManager.GetString("Database_Password", resourceCulture);
            }
        }
        
        internal static string Database_Server {
            get {
                return ResourceManager.GetString("Database_Server", resourceCulture);
            }
        }
        
        internal static string Database_User {
            get {
                return ResourceManager.GetString("Database_User", resourceCulture);
            }
        }
        
        internal static string default1 {
            get {
                return ResourceManager.GetString("default1", resourceCulture);
            }
        }
        
        internal static string Del {
            get {
                return ResourceManager.GetString("Del", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string Delete_Children {
            get {
                return ResourceManager.GetString("Delete_Children", resourceCulture);
            }
        }
        
        internal static string Delete_Column {
            get {
                return ResourceManager.GetString("Delete_Column", resourceCulture);
            }
        }
        
        internal static string Delete_List {
            get {
                return ResourceManager.GetString("Delete_List", resourceCulture);
            }
        }
        
        internal static string Delete_Row {
            get {
                return ResourceManager.GetString("Delete_Row", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string Description1 {
            get {
                return ResourceManager.GetString("Description1", resourceCulture);
            }
        }
        
        internal static string Display_Name {
            get {
                return ResourceManager.GetString("Display_Name", resourceCulture);
            }
        }
        
        internal static string Display_totals_next_to_sorted {
            get {
                return ResourceManager.GetString("Display_totals_next_to_sorted", resourceCulture);
            }
        }
        
        internal static string Do_you_want_to_overwrite_the {
            get {
                return ResourceManager.GetString("Do_you_want_to_overwrite_the", resourceCulture);
            }
        }
        
        internal static string Do_you_wish_to_adjust_formulas {
            get {
                return ResourceManager.GetString("Do_you_wish_to_adjust_formulas", resourceCulture);
            }
        }
        
        internal static string Do_you_wish_to_save_this {
            get {
                return ResourceManager.GetString("Do_you_wish_to_save_this", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        internal static string Edit_attribute_settings {
            get {
                return ResourceManager.GetString("Edit_attribute_settings", resourceCulture);
            }
        }
        
        internal static string Edit_Column {
            get {
                return ResourceManager.GetString("Edit_Column", resourceCulture);
            }
        }
        
        internal static string Edit_Field {
            get {
                return ResourceManager.GetString("Edit_Field", resourceCulture);
            }
        }
        
        internal static string Edit_Report {
            get {
                return ResourceManager.GetString("Edit_Report", resourceCulture);
            }
        }
        
        internal static string Edit_Row {
            get {
                return ResourceManager.GetString("Edit_Row", resourceCulture);
            }
        }
        
        internal static string Edit_Value {
            get {
                return ResourceManager.GetString("Edit_Value", resourceCulture);
            }
        }
        
        internal static string Email_as_job_is_running {
            get {
                return ResourceManager.GetString("Email_as_job_is_running", resourceCulture);
            }
        }
        
        internal static string Email_Settings {
            get {
                return ResourceManager.GetString("Email_Settings", resourceCulture);
            }
        }
        
        internal static string Email_Type {
            get {
                return ResourceManager.GetString("Email_Type", resourceCulture);
            }
        }
        
        internal static string Email_when_job_is_complete {
            get {
                return ResourceManager.GetString("Email_when_job_is_complete", resourceCulture);
            }
        }
        
        internal static string Emails {
            get {
                return ResourceManager.GetString("Emails", resourceCulture);
            }
        }
        
        internal static string Empty {
            get {
                return ResourceManager.GetString("Empty", resourceCulture);
            }
        }
        
        internal static string Empty_Column {
            get {
                return ResourceManager.GetString("Empty_Column", resourceCulture);
            }
        }
        
        internal static string Empty_Row {
            get {
                return ResourceManager.GetString("Empty_Row", resourceCulture);
            }
        }
        
        internal static string Enable_include_exclude_list_one {
            get {
                return ResourceManager.GetString("Enable_include_exclude_list_one", resourceCulture);
            }
        }
        
        internal static string Enable_organizations_options {
            get {
                return ResourceManager.GetString("Enable_organizations_options", resourceCulture);
            }
        }
        
        internal static string Enable_Show_Additional_Details {
            get {
                return ResourceManager.GetString("Enable_Show_Additional_Details", resourceCulture);
            }
        }
        
        internal static string End_Date {
            get {
                return ResourceManager.GetString("End_Date", resourceCulture);
            }
        }
        
        internal static string EndpointManager {
            get {
                return ResourceManager.GetString("EndpointManager", resourceCulture);
            }
        }
        
        internal static string Enter_any_conditions_for_this {
            get {
                return ResourceManager.GetString("Enter_any_conditions_for_this", resourceCulture);
            }
        }
        
        internal static string Enter_the_name_of_the_file_you {
            get {
                return ResourceManager.GetString("Enter_the_name_of_the_file_you", resourceCulture);
            }
        }
        
        internal static string Enter_the_name_of_the_report {
            get {
                return ResourceManager.GetString("Enter_the_name_of_the_report", resourceCulture);
            }
        }
        
        internal static string Enter_URL {
            get {
                return ResourceManager.GetString("Enter_URL", resourceCulture);
            }
        }
        
        internal static string ERP {
            get {
                return ResourceManager.GetString("ERP", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Error_adding_organizational_type {
            get {
                return ResourceManager.GetString("Error_adding_organizational_type", resourceCulture);
            }
        }
        
        internal static string Error_importing_report {
            get {
                return ResourceManager.GetString("Error_importing_report", resourceCulture);
            }
        }
        
        internal static string Error_moving_item {
            get {
                return ResourceManager.GetString("Error_moving_item", resourceCulture);
            }
        }
        
        internal static string Error_restarting_services {
            get {
                return ResourceManager.GetString("Error_restarting_services", resourceCulture);
            }
        }
        
        internal static string Error_retrieving_object {
            get {
                return ResourceManager.GetString("Error_retrieving_object", resourceCulture);
            }
        }
        
        internal static string Error_retrieving_report_Error {
            get {
                return ResourceManager.GetString("Error_retrieving_report_Error", resourceCulture);
            }
        }
        
        internal static string Error_saving_report {
            get {
                return ResourceManager.GetString("Error_saving_report", resourceCulture);
            }
        }
        
        internal static string Error_updating_report {
            get {
                return ResourceManager.GetString("Error_updating_report", resourceCulture);
            }
        }
        
        internal static string Error1 {
            get {
                return ResourceManager.GetString("Error1", resourceCulture);
            }
        }
        
        internal static string Event_Logs {
            get {
                return ResourceManager.GetString("Event_Logs", resourceCulture);
            }
        }
        
        internal static string Every {
            get {
                return ResourceManager.GetString("Every", resourceCulture);
            }
        }
        
        internal static string Excluded {
            get {
                return ResourceManager.GetString("Excluded", resourceCulture);
            }
        }
        
        internal static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        internal static string Export_Report {
            get {
                return ResourceManager.GetString("Export_Report", resourceCulture);
            }
        }
        
        internal static string Field {
            get {
                return ResourceManager.GetString("Field", resourceCulture);
            }
        }
        
        internal static string Field1 {
            get {
                return ResourceManager.GetString("Field1", resourceCulture);
            }
        }
        
        internal static string Field2 {
            get {
                return ResourceManager.GetString("Field2", resourceCulture);
            }
        }
        
        internal static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        internal static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        internal static string From_Address {
            get {
                return ResourceManager.GetString("From_Address", resourceCulture);
            }
        }
        
        internal static string Good_computers_query {
            get {
                return ResourceManager.GetString("Good_computers_query", resourceCulture);
            }
        }
        
        internal static string Graph {
            get {
                return ResourceManager.GetString("Graph", resourceCulture);
            }
        }
        
        internal static string Group_already_exists {
            get {
                return ResourceManager.GetString("Group_already_exists", resourceCulture);
            }
        }
        
        internal static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        internal static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        internal static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        internal static string Import_Report {
            get {
                return ResourceManager.GetString("Import_Report", resourceCulture);
            }
        }
        
        internal static string Include_Exclude_Lists {
            get {
                return ResourceManager.GetString("Include_Exclude_Lists", resourceCulture);
            }
        }
        
        internal static string Included {
            get {
                return ResourceManager.GetString("Included", resourceCulture);
            }
        }
        
        internal static string Insert_at_Bottom {
            get {
                return ResourceManager.GetString("Insert_at_Bottom", resourceCulture);
            }
        }
        
        internal static string Insert_at_End {
            get {
                return ResourceManager.GetString("Insert_at_End", resourceCulture);
            }
        }
        
        internal static string Insert_Field {
            get {
                return ResourceManager.GetString("Insert_Field", resourceCulture);
            }
        }
        
        internal static string Insert_where_clicked {
            get {
                return ResourceManager.GetString("Insert_where_clicked", resourceCulture);
            }
        }
        
        internal static string Job_type {
            get {
                return ResourceManager.GetString("Job_type", resourceCulture);
            }
        }
        
        internal static string LDAP_Synchronization {
            get {
                return ResourceManager.GetString("LDAP_Synchronization", resourceCulture);
            }
        }
        
        internal static string LDAP_Wizard {
            get {
                return ResourceManager.GetString("LDAP_Wizard", resourceCulture);
            }
        }
        
        internal static string Limited_mofications_allowed {
            get {
                return ResourceManager.GetString("Limited_mofications_allowed", resourceCulture);
            }
        }
        
        internal static string Link {
            get {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }
        
        internal static string Link_Name {
            get {
                return ResourceManager.GetString("Link_Name", resourceCulture);
            }
        }
        
        internal static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        internal static string Login_To_SMTP_Server {
            get {
                return ResourceManager.GetString("Login_To_SMTP_Server", resourceCulture);
            }
        }
        
        internal static string Logo_Image {
            get {
                return ResourceManager.GetString("Logo_Image", resourceCulture);
            }
        }
        
        internal static string Manage_Reports {
            get {
                return ResourceManager.GetString("Manage_Reports", resourceCulture);
            }
        }
        
        internal static string Management_Suite_and_Asset {
            get {
                return ResourceManager.GetString("Management_Suite_and_Asset", resourceCulture);
            }
        }
        
        internal static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        internal static string Message_Style {
            get {
                return ResourceManager.GetString("Message_Style", resourceCulture);
            }
        }
        
        internal static string Message_Style1 {
            get {
                return ResourceManager.GetString("Message_Style1", resourceCulture);
            }
        }
        
        internal static string Messages_to_include_underneath {
            get {
                return ResourceManager.GetString("Messages_to_include_underneath", resourceCulture);
            }
        }
        
        internal static string minutes {
            get {
                return ResourceManager.GetString("minutes", resourceCulture);
            }
        }
        
        internal static string Monitor_all_jobs_of_this_name {
            get {
                return ResourceManager.GetString("Monitor_all_jobs_of_this_name", resourceCulture);
            }
        }
        
        internal static string Monitor_just_this_job {
            get {
                return ResourceManager.GetString("Monitor_just_this_job", resourceCulture);
            }
        }
        
        internal static string Monitor_Tasks {
            get {
                return ResourceManager.GetString("Monitor_Tasks", resourceCulture);
            }
        }
        
        internal static string Monitored_Tasks {
            get {
                return ResourceManager.GetString("Monitored_Tasks", resourceCulture);
            }
        }
        
        internal static string Multiple_Cores {
            get {
                return ResourceManager.GetString("Multiple_Cores", resourceCulture);
            }
        }
        
        internal static string Must_keep_the_first_item_in {
            get {
                return ResourceManager.GetString("Must_keep_the_first_item_in", resourceCulture);
            }
        }
        
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        internal static string Name1 {
            get {
                return ResourceManager.GetString("Name1", resourceCulture);
            }
        }
        
        internal static string Needed_Quantity {
            get {
                return ResourceManager.GetString("Needed_Quantity", resourceCulture);
            }
        }
        
        internal static string Needed_Quantity1 {
            get {
                return ResourceManager.GetString("Needed_Quantity1", resourceCulture);
            }
        }
        
        internal static string New_Group {
            get {
                return ResourceManager.GetString("New_Group", resourceCulture);
            }
        }
        
        internal static string New_Item {
            get {
                return ResourceManager.GetString("New_Item", resourceCulture);
            }
        }
        
        internal static string New_List {
            get {
                return ResourceManager.GetString("New_List", resourceCulture);
            }
        }
        
        internal static string New_Message {
            get {
                return ResourceManager.GetString("New_Message", resourceCulture);
            }
        }
        
        internal static string New_Org {
            get {
                return ResourceManager.GetString("New_Org", resourceCulture);
            }
        }
        
        internal static string New_Section {
            get {
                return ResourceManager.GetString("New_Section", resourceCulture);
            }
        }
        
        internal static string New_Value {
            get {
                return ResourceManager.GetString("New_Value", resourceCulture);
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        internal static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        internal static string No_Asset_Control_attribute {
            get {
                return ResourceManager.GetString("No_Asset_Control_attribute", resourceCulture);
            }
        }
        
        internal static string No_attribute_selected {
            get {
                return ResourceManager.GetString("No_attribute_selected", resourceCulture);
            }
        }
        
        internal static string No_Management_Suite_attribute {
            get {
                return ResourceManager.GetString("No_Management_Suite_attribute", resourceCulture);
            }
        }
        
        internal static string No1 {
            get {
                return ResourceManager.GetString("No1", resourceCulture);
            }
        }
        
        internal static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string Operation {
            get {
                return ResourceManager.GetString("Operation", resourceCulture);
            }
        }
        
        internal static string optional {
            get {
                return ResourceManager.GetString("optional", resourceCulture);
            }
        }
        
        internal static string Organizations {
            get {
                return ResourceManager.GetString("Organizations", resourceCulture);
            }
        }
        
        internal static string Output_File {
            get {
                return ResourceManager.GetString("Output_File", resourceCulture);
            }
        }
        
        internal static string Overwrite_Value {
            get {
                return ResourceManager.GetString("Overwrite_Value", resourceCulture);
            }
        }
        
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        internal static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        internal static string Percent_of_two_fields {
            get {
                return ResourceManager.GetString("Percent_of_two_fields", resourceCulture);
            }
        }
        
        internal static string Please_wait_while_the_services {
            get {
                return ResourceManager.GetString("Please_wait_while_the_services", resourceCulture);
            }
        }
        
        internal static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        internal static string Power_Sort {
            get {
                return ResourceManager.GetString("Power_Sort", resourceCulture);
            }
        }
        
        internal static string Product_not_Installed {
            get {
                return ResourceManager.GetString("Product_not_Installed", resourceCulture);
            }
        }
        
        internal static string Publisher {
            get {
                return ResourceManager.GetString("Publisher", resourceCulture);
            }
        }
        
        internal static string Query {
            get {
                return ResourceManager.GetString("Query", resourceCulture);
            }
        }
        
        internal static string Query_Totals {
            get {
                return ResourceManager.GetString("Query_Totals", resourceCulture);
            }
        }
        
        internal static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        internal static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        internal static string Replace_computers_query {
            get {
                return ResourceManager.GetString("Replace_computers_query", resourceCulture);
            }
        }
        
        internal static string Report_Exists {
            get {
                return ResourceManager.GetString("Report_Exists", resourceCulture);
            }
        }
        
        internal static string Report_exported_successfully {
            get {
                return ResourceManager.GetString("Report_exported_successfully", resourceCulture);
            }
        }
        
        internal static string Report_imported_successfully {
            get {
                return ResourceManager.GetString("Report_imported_successfully", resourceCulture);
            }
        }
        
        internal static string Report_Settings {
            get {
                return ResourceManager.GetString("Report_Settings", resourceCulture);
            }
        }
        
        internal static string Report_Store {
            get {
                return ResourceManager.GetString("Report_Store", resourceCulture);
            }
        }
        
        internal static string Report_updated_successfully {
            get {
                return ResourceManager.GetString("Report_updated_successfully", resourceCulture);
            }
        }
        
        internal static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        internal static string Restarting_Services {
            get {
                return ResourceManager.GetString("Restarting_Services", resourceCulture);
            }
        }
        
        internal static string Right_click_to_edit_the_rows {
            get {
                return ResourceManager.GetString("Right_click_to_edit_the_rows", resourceCulture);
            }
        }
        
        internal static string Row {
            get {
                return ResourceManager.GetString("Row", resourceCulture);
            }
        }
        
        internal static string Row_Text {
            get {
                return ResourceManager.GetString("Row_Text", resourceCulture);
            }
        }
        
        internal static string Row1 {
            get {
                return ResourceManager.GetString("Row1", resourceCulture);
            }
        }
        
        internal static string Row2 {
            get {
                return ResourceManager.GetString("Row2", resourceCulture);
            }
        }
        
        internal static string Run {
            get {
                return ResourceManager.GetString("Run", resourceCulture);
            }
        }
        
        internal static string Run_Reports {
            get {
                return ResourceManager.GetString("Run_Reports", resourceCulture);
            }
        }
        
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        internal static string Save_and_Run {
            get {
                return ResourceManager.GetString("Save_and_Run", resourceCulture);
            }
        }
        
        internal static string Save_As {
            get {
                return ResourceManager.GetString("Save_As", resourceCulture);
            }
        }
        
        internal static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }
        
        internal static string Scope_Synchronization {
            get {
                return ResourceManager.GetString("Scope_Synchronization", resourceCulture);
            }
        }
        
        internal static string Scopes {
            get {
                return ResourceManager.GetString("Scopes", resourceCulture);
            }
        }
        
        internal static string Section {
            get {
                return ResourceManager.GetString("Section", resourceCulture);
            }
        }
        
        internal static string Section_Header {
            get {
                return ResourceManager.GetString("Section_Header", resourceCulture);
            }
        }
        
        internal static string Section1 {
            get {
                return ResourceManager.GetString("Section1", resourceCulture);
            }
        }
        
        internal static string Section2 {
            get {
                return ResourceManager.GetString("Section2", resourceCulture);
            }
        }
        
        internal static string Section3 {
            get {
                return ResourceManager.GetString("Section3", resourceCulture);
            }
        }
        
        internal static string Select_an_attribute_that_you {
            get {
                return ResourceManager.GetString("Select_an_attribute_that_you", resourceCulture);
            }
        }
        
        internal static string Select_Computers {
            get {
                return ResourceManager.GetString("Select_Computers", resourceCulture);
            }
        }
        
        internal static string Select_Field {
            get {
                return ResourceManager.GetString("Select_Field", resourceCulture);
            }
        }
        
        internal static string Select_the_attribute_you_wish_to {
            get {
                return ResourceManager.GetString("Select_the_attribute_you_wish_to", resourceCulture);
            }
        }
        
        internal static string Select_the_attributes_you_want {
            get {
                return ResourceManager.GetString("Select_the_attributes_you_want", resourceCulture);
            }
        }
        
        internal static string Select_the_attributes_you_would {
            get {
                return ResourceManager.GetString("Select_the_attributes_you_would", resourceCulture);
            }
        }
        
        internal static string Select_the_Organizational_type {
            get {
                return ResourceManager.GetString("Select_the_Organizational_type", resourceCulture);
            }
        }
        
        internal static string Select_the_Organizational_type1 {
            get {
                return ResourceManager.GetString("Select_the_Organizational_type1", resourceCulture);
            }
        }
        
        internal static string Select_the_product_you_wish_to {
            get {
                return ResourceManager.GetString("Select_the_product_you_wish_to", resourceCulture);
            }
        }
        
        internal static string Send_data_about_all_machines {
            get {
                return ResourceManager.GetString("Send_data_about_all_machines", resourceCulture);
            }
        }
        
        internal static string Set_Level_Names {
            get {
                return ResourceManager.GetString("Set_Level_Names", resourceCulture);
            }
        }
        
        internal static string Set_rule_active {
            get {
                return ResourceManager.GetString("Set_rule_active", resourceCulture);
            }
        }
        
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        internal static string Show_Additional_Details {
            get {
                return ResourceManager.GetString("Show_Additional_Details", resourceCulture);
            }
        }
        
        internal static string Show_Additional_Details_Text {
            get {
                return ResourceManager.GetString("Show_Additional_Details_Text", resourceCulture);
            }
        }
        
        internal static string Show_Not_Exist_Option {
            get {
                return ResourceManager.GetString("Show_Not_Exist_Option", resourceCulture);
            }
        }
        
        internal static string Show_Number_Attr {
            get {
                return ResourceManager.GetString("Show_Number_Attr", resourceCulture);
            }
        }
        
        internal static string Show_Start_and_End_Date_Fields {
            get {
                return ResourceManager.GetString("Show_Start_and_End_Date_Fields", resourceCulture);
            }
        }
        
        internal static string Show_Totals {
            get {
                return ResourceManager.GetString("Show_Totals", resourceCulture);
            }
        }
        
        internal static string SMTP_Port_must_be_an_integer {
            get {
                return ResourceManager.GetString("SMTP_Port_must_be_an_integer", resourceCulture);
            }
        }
        
        internal static string SMTP_Server {
            get {
                return ResourceManager.GetString("SMTP_Server", resourceCulture);
            }
        }
        
        internal static string Software_Cost {
            get {
                return ResourceManager.GetString("Software_Cost", resourceCulture);
            }
        }
        
        internal static string Software_Cost_Console_Started {
            get {
                return ResourceManager.GetString("Software_Cost_Console_Started", resourceCulture);
            }
        }
        
        internal static string Sort {
            get {
                return ResourceManager.GetString("Sort", resourceCulture);
            }
        }
        
        internal static string Sorted {
            get {
                return ResourceManager.GetString("Sorted", resourceCulture);
            }
        }
        
        internal static string Sorted_Values {
            get {
                return ResourceManager.GetString("Sorted_Values", resourceCulture);
            }
        }
        
        internal static string SQL_Only {
            get {
                return ResourceManager.GetString("SQL_Only", resourceCulture);
            }
        }
        
        internal static string SQL_Query {
            get {
                return ResourceManager.GetString("SQL_Query", resourceCulture);
            }
        }
        
        internal static string Start_Date {
            get {
                return ResourceManager.GetString("Start_Date", resourceCulture);
            }
        }
        
        internal static string Subtract_two_fields {
            get {
                return ResourceManager.GetString("Subtract_two_fields", resourceCulture);
            }
        }
        
        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        internal static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }
        
        internal static string Sync_Now {
            get {
                return ResourceManager.GetString("Sync_Now", resourceCulture);
            }
        }
        
        internal static string System_Settings {
            get {
                return ResourceManager.GetString("System_Settings", resourceCulture);
            }
        }
        
        internal static string Tables_Owner {
            get {
                return ResourceManager.GetString("Tables_Owner", resourceCulture);
            }
        }
        
        internal static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        internal static string Text_Only {
            get {
                return ResourceManager.GetString("Text_Only", resourceCulture);
            }
        }
        
        internal static string The_new_column_you_are_trying_to {
            get {
                return ResourceManager.GetString("The_new_column_you_are_trying_to", resourceCulture);
            }
        }
        
        internal static string The_URL_for_the_web_console_is {
            get {
                return ResourceManager.GetString("The_URL_for_the_web_console_is", resourceCulture);
            }
        }
        
        internal static string The_value_already {
            get {
                return ResourceManager.GetString("The_value_already", resourceCulture);
            }
        }
        
        internal static string There_was_an_error_saving_the {
            get {
                return ResourceManager.GetString("There_was_an_error_saving_the", resourceCulture);
            }
        }
        
        internal static string This_is_an_Asset_Control_report {
            get {
                return ResourceManager.GetString("This_is_an_Asset_Control_report", resourceCulture);
            }
        }
        
        internal static string This_is_an_Asset_Control_report1 {
            get {
                return ResourceManager.GetString("This_is_an_Asset_Control_report1", resourceCulture);
            }
        }
        
        internal static string This_is_Combined_Management {
            get {
                return ResourceManager.GetString("This_is_Combined_Management", resourceCulture);
            }
        }
        
        internal static string This_is_Combined_Management1 {
            get {
                return ResourceManager.GetString("This_is_Combined_Management1", resourceCulture);
            }
        }
        
        internal static string This_is_Management_Suite {
            get {
                return ResourceManager.GetString("This_is_Management_Suite", resourceCulture);
            }
        }
        
        internal static string This_is_Management_Suite1 {
            get {
                return ResourceManager.GetString("This_is_Management_Suite1", resourceCulture);
            }
        }
        
        internal static string This_organizational_type_has {
            get {
                return ResourceManager.GetString("This_organizational_type_has", resourceCulture);
            }
        }
        
        internal static string This_organizational_unit_has {
            get {
                return ResourceManager.GetString("This_organizational_unit_has", resourceCulture);
            }
        }
        
        internal static string This_product_is_not_currently {
            get {
                return ResourceManager.GetString("This_product_is_not_currently", resourceCulture);
            }
        }
        
        internal static string This_report_already_exists {
            get {
                return ResourceManager.GetString("This_report_already_exists", resourceCulture);
            }
        }
        
        internal static string This_report_uses_the_SQL {
            get {
                return ResourceManager.GetString("This_report_uses_the_SQL", resourceCulture);
            }
        }
        
        internal static string This_reports_uses_special_dll {
            get {
                return ResourceManager.GetString("This_reports_uses_special_dll", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string To_calculate_cost_for {
            get {
                return ResourceManager.GetString("To_calculate_cost_for", resourceCulture);
            }
        }
        
        internal static string TOTAL {
            get {
                return ResourceManager.GetString("TOTAL", resourceCulture);
            }
        }
        
        internal static string total_column_must_have_name {
            get {
                return ResourceManager.GetString("total_column_must_have_name", resourceCulture);
            }
        }
        
        internal static string Total1 {
            get {
                return ResourceManager.GetString("Total1", resourceCulture);
            }
        }
        
        internal static string Total2 {
            get {
                return ResourceManager.GetString("Total2", resourceCulture);
            }
        }
        
        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        internal static string Unit_size {
            get {
                return ResourceManager.GetString("Unit_size", resourceCulture);
            }
        }
        
        internal static string Unit_Size1 {
            get {
                return ResourceManager.GetString("Unit_Size1", resourceCulture);
            }
        }
        
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        internal static string Unsort {
            get {
                return ResourceManager.GetString("Unsort", resourceCulture);
            }
        }
        
        internal static string Unsorted_Values {
            get {
                return ResourceManager.GetString("Unsorted_Values", resourceCulture);
            }
        }
        
        internal static string Unused_After {
            get {
                return ResourceManager.GetString("Unused_After", resourceCulture);
            }
        }
        
        internal static string Upgradable_computers_query {
            get {
                return ResourceManager.GetString("Upgradable_computers_query", resourceCulture);
            }
        }
        
        internal static string Upgrade_computer_settings {
            get {
                return ResourceManager.GetString("Upgrade_computer_settings", resourceCulture);
            }
        }
        
        internal static string Use_Alternative_Price {
            get {
                return ResourceManager.GetString("Use_Alternative_Price", resourceCulture);
            }
        }
        
        internal static string Use_SQL {
            get {
                return ResourceManager.GetString("Use_SQL", resourceCulture);
            }
        }
        
        internal static string Use_SSL {
            get {
                return ResourceManager.GetString("Use_SSL", resourceCulture);
            }
        }
        
        internal static string USER {
            get {
                return ResourceManager.GetString("USER", resourceCulture);
            }
        }
        
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        internal static string Value1 {
            get {
                return ResourceManager.GetString("Value1", resourceCulture);
            }
        }
        
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        internal static string When_using_SQL_statement_you {
            get {
                return ResourceManager.GetString("When_using_SQL_statement_you", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        internal static string yes1 {
            get {
                return ResourceManager.GetString("yes1", resourceCulture);
            }
        }
        
        internal static string You_do_not_have_rights_to_run {
            get {
                return ResourceManager.GetString("You_do_not_have_rights_to_run", resourceCulture);
            }
        }
        
        internal static string You_may_only_view_sample {
            get {
                return ResourceManager.GetString("You_may_only_view_sample", resourceCulture);
            }
        }
        
        internal static string You_may_use_as_wildcard {
            get {
                return ResourceManager.GetString("You_may_use_as_wildcard", resourceCulture);
            }
        }
        
        internal static string You_must_restart {
            get {
                return ResourceManager.GetString("You_must_restart", resourceCulture);
            }
        }
    }
}
