/*
 * Writes delivery-method and policy records, most of them by look-up-then-insert. A row is looked
 * up by a natural key: name plus console user, LDAP server URL, or policy GUID. If found, it is
 * updated when the caller asks to overwrite; if the look-up throws, it is inserted and its
 * identity is read back by the same key and returned. Text values go through ? markers with
 * matching name and value arrays, while numbers are written straight into the statement text.
 * Oracle inserts name the key column and give it 0; other databases leave it out. The longest
 * AddDeliveryMethod overload works differently, serialising its settings as name/value XML and
 * passing them to AddAgentBehavior.
 */
using System;
using System.Data.OleDb;
using Microsoft.Win32;
using System.Xml;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database
{
    public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
    {
        /// <summary>
        /// Builds an EDeliveryMethod XML document from the arguments, stores it through
        /// AddAgentBehavior and returns that call's result. Each setting becomes a p element with a
        /// Name and a Val, all under one pairs element. Integer flags become "false" for 0 and
        /// "true" for any other value.
        /// </summary>
        public int AddDeliveryMethod(bool bOverwrite, int iUser, int iMulticastOptions_Idn, int iType, string sName, string sDescription,
            int iBandwidthOptions, int iHideAllFeedback, int iAllowCancel, int iShowFullUI,
            int iOnlyDownloadFromPeer, int iUseDynamicBandwidth, int iMinDynamicBandwidth, int iPeerPacketDelay, int iSourcePacketDelay,
            int iRebootOption, int iDelayUntilLogin, int iAllowUserDelay, int iUseCustomMessage, string sCustomMessage,
            int iCustomMessageTimeout, int iMaxDistThreads, int iAPMType, int iAPMFrequency, int iAPMPeriodicPeriod,
            int iOSDowngrade, int iClientDowngrade, int iDiscoveryRetries, int iDiscoveryTimeout,
            int iSubnetBroadcastTimeout, int iIsSubnetBroadcastDisabled, int iIsDNSWINSLookupDisabled,
            int iDiscoveryMethod, int iSADPercentage, int iDeferral, int iMaxDeferrals, int iWaitForUser, int iDefaultActionTimeout, int iDisplayToUser, int iDomainDiscovery, int iMaxThreads, int iFailedMachineLimit,
            int iDaysInCache, int iRepDaysInCache, int iWANMinSleep, int iWANMaxSleep, int iLocalMinSleep, int iLocalMaxSleep, int iMCRepWOL, int iWOLSleep)
        {
            int rc = NOT_EXIST;
            XmlDocument doc = new XmlDocument();
            // The root's children are appended in the order below. The root itself is attached to
            // the document only after every child is in place.
            XmlElement root = doc.CreateElement("EDeliveryMethod");

            // DuplicateReferences is written as an empty element.
            XmlElement el1 = doc.CreateElement("DuplicateReferences");
            root.AppendChild(el1);

            // SyncEnabled is always "No".
            XmlElement el2 = doc.CreateElement("SyncEnabled");
            el2.InnerText = "No";
            root.AppendChild(el2);

            // LastSavedDate is the local time of this call, formatted by the project's date
            // utility.
            XmlElement el3 = doc.CreateElement("LastSavedDate");
            el3.InnerText = DorteRen.Utility.Dates.GetAmericanStringFromDate3(DateTime.Now);
            root.AppendChild(el3);

            // The same sName is also passed to AddAgentBehavior as the record's name.
            XmlElement el4 = doc.CreateElement("Name");
            el4.InnerText = sName;
            root.AppendChild(el4);

            XmlElement el5 = doc.CreateElement("Groups");
            XmlElement el6 = doc.CreateElement("string");
            // The single group entry is the literal "1" when iUser is 1. For any other user it is
            // that console user's Name read from ConsoleUser, e.g. iUser 7 queries ConsoleUser_Idn
            // = 7.
            if (iUser == 1) el6.InnerText = "1";
            else
            {
                string sql = "SELECT Name FROM ConsoleUser WHERE ConsoleUser_Idn = " + iUser.ToString();
                el6.InnerText = Get_SingleValue(sql);
            }            
            el5.AppendChild(el6);
            root.AppendChild(el5);

            XmlElement el7 = doc.CreateElement("pairs");

            // Pairs appear in the serialised XML in the order they are added here. Example:
            // iWaitForUser 0 gives WaitForUserResponse "false", and 2 gives "true".
            el7.AppendChild(BuildDMXml(doc, "WaitForUserResponse", (iWaitForUser == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "DelayUntilLogin", (iDelayUntilLogin == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "SADPercentage", iSADPercentage.ToString()));
            el7.AppendChild(BuildDMXml(doc, "UseDynamicBandwidth", (iUseDynamicBandwidth == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "IsDNSWINSLookupDisabled", (iIsDNSWINSLookupDisabled == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "APMPeriodicPeriod", iAPMPeriodicPeriod.ToString()));
            el7.AppendChild(BuildDMXml(doc, "Description", sDescription));
            el7.AppendChild(BuildDMXml(doc, "ClientDowngrade", (iClientDowngrade == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "CustomMessage", sCustomMessage));
            el7.AppendChild(BuildDMXml(doc, "PeerPacketDelay", iPeerPacketDelay.ToString()));
            el7.AppendChild(BuildDMXml(doc, "OnlyDownloadFromPeer", (iOnlyDownloadFromPeer == 0) ? "false" : "true"));
            // DownloadFromSourceOnly is always "false" and is not taken from any argument.
            el7.AppendChild(BuildDMXml(doc, "DownloadFromSourceOnly", "false"));
            el7.AppendChild(BuildDMXml(doc, "RebootOption", iRebootOption.ToString()));
            // DeliveryMethodIdn is the fixed "-1" in every document built here.
            el7.AppendChild(BuildDMXml(doc, "DeliveryMethodIdn", "-1"));
            el7.AppendChild(BuildDMXml(doc, "BandwidthOption", iBandwidthOptions.ToString()));
            el7.AppendChild(BuildDMXml(doc, "DomainDiscovery", iDomainDiscovery.ToString()));
            el7.AppendChild(BuildDMXml(doc, "MaxThreads", iMaxThreads.ToString()));
            el7.AppendChild(BuildDMXml(doc, "MaximumNumberOfDeferrals", iMaxDeferrals.ToString()));            
            el7.AppendChild(BuildDMXml(doc, "SourcePacketDelay", iSourcePacketDelay.ToString()));
            // UseMulticast is "false" only when iMulticastOptions_Idn is -1; any other id,
            // including 0, gives "true".
            el7.AppendChild(BuildDMXml(doc, "UseMulticast", (iMulticastOptions_Idn == -1) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "SubnetBroadcastTimeout", iSubnetBroadcastTimeout.ToString()));
            // ConsoleUserIdn carries the raw number, even though the Groups entry above may hold
            // the user's name instead.
            el7.AppendChild(BuildDMXml(doc, "ConsoleUserIdn", iUser.ToString()));
            el7.AppendChild(BuildDMXml(doc, "FailedMachineLimit", iFailedMachineLimit.ToString()));
            // Bandwidth values are fixed: WAN is always "60" here and LAN, further down, always
            // "90".
            el7.AppendChild(BuildDMXml(doc, "AllowedBandwidthWAN", "60"));    
            el7.AppendChild(BuildDMXml(doc, "DisplayResultToUser", (iDisplayToUser == 0) ? "false" : "true"));  
            el7.AppendChild(BuildDMXml(doc, "MCRepWOL", iMCRepWOL.ToString()));
            el7.AppendChild(BuildDMXml(doc, "UseCustomMessage", (iUseCustomMessage == 0) ? "false" : "true"));            
            el7.AppendChild(BuildDMXml(doc, "MinDynamicBandwidth", iMinDynamicBandwidth.ToString()));
            el7.AppendChild(BuildDMXml(doc, "DefaultTimeoutAction", iDefaultActionTimeout.ToString()));
            el7.AppendChild(BuildDMXml(doc, "LocalMinSleep", iLocalMinSleep.ToString()));
            el7.AppendChild(BuildDMXml(doc, "IsSubnetBroadcastDisabled", (iIsSubnetBroadcastDisabled == 0) ? "false" : "true"));      
            el7.AppendChild(BuildDMXml(doc, "APMFrequency", iAPMFrequency.ToString()));
            el7.AppendChild(BuildDMXml(doc, "OSDowngrade", (iOSDowngrade == 0) ? "false" : "true"));  
            el7.AppendChild(BuildDMXml(doc, "AllowUserDelay", (iAllowUserDelay == 0) ? "false" : "true"));
            // iDeferral feeds two pairs: DeferralSnoozeTimePeriod here and DeferralSnoozeTime
            // below.
            el7.AppendChild(BuildDMXml(doc, "DeferralSnoozeTimePeriod", iDeferral.ToString()));
            el7.AppendChild(BuildDMXml(doc, "MaxDistThreads", iMaxDistThreads.ToString()));
            el7.AppendChild(BuildDMXml(doc, "DiscoveryTimeout", iDiscoveryTimeout.ToString()));
            el7.AppendChild(BuildDMXml(doc, "DiscoveryRetries", iDiscoveryRetries.ToString()));
            el7.AppendChild(BuildDMXml(doc, "APMType", iAPMType.ToString()));            
            el7.AppendChild(BuildDMXml(doc, "WANMinSleep", iWANMinSleep.ToString()));
            // The MulticastOptions_Idn pair is "-1" whatever the argument; only UseMulticast above
            // reflects iMulticastOptions_Idn.
            el7.AppendChild(BuildDMXml(doc, "MulticastOptions_Idn", "-1"));
            el7.AppendChild(BuildDMXml(doc, "Type", iType.ToString()));
            el7.AppendChild(BuildDMXml(doc, "DaysInCache", iDaysInCache.ToString()));
            el7.AppendChild(BuildDMXml(doc, "AllowCancel", (iAllowCancel == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "HideAllFeedback", (iHideAllFeedback == 0) ? "false" : "true"));
            el7.AppendChild(BuildDMXml(doc, "WOLSleep", iWOLSleep.ToString()));
            el7.AppendChild(BuildDMXml(doc, "AllowedBandwidthLAN", "90"));   
            // APMStartNow, AllowPreDownloadPopup, AllowPreDeployPopup and RunFromSource are all
            // constant "false" values.
            el7.AppendChild(BuildDMXml(doc, "APMStartNow", "false")); 
            el7.AppendChild(BuildDMXml(doc, "AllowPreDownloadPopup", "false")); 
            el7.AppendChild(BuildDMXml(doc, "WANMaxSleep", iWANMaxSleep.ToString()));
            el7.AppendChild(BuildDMXml(doc, "AllowPreDeployPopup", "false"));        
            el7.AppendChild(BuildDMXml(doc, "DeferralSnoozeTime", iDeferral.ToString()));
            el7.AppendChild(BuildDMXml(doc, "RepDaysInCache", iRepDaysInCache.ToString()));            
            el7.AppendChild(BuildDMXml(doc, "LocalMaxSleep", iLocalMaxSleep.ToString()));
            el7.AppendChild(BuildDMXml(doc, "ShowFullUI", (iShowFullUI == 0) ? "false" : "true"));
            // DaysInCacheOnRep repeats iRepDaysInCache, which is already written as
            // RepDaysInCache.
            el7.AppendChild(BuildDMXml(doc, "DaysInCacheOnRep", iRepDaysInCache.ToString()));          
            
            el7.AppendChild(BuildDMXml(doc, "RunFromSource", "false"));
            // Several settings are written a second time under another name. DomainDiscoveryOption
            // repeats iDomainDiscovery, MCRepWakeOnLAN gives iMCRepWOL as a boolean (0 is
            // "false"), and WakeOnLANSleep repeats iWOLSleep.
            el7.AppendChild(BuildDMXml(doc, "DomainDiscoveryOption", iDomainDiscovery.ToString()));          
            el7.AppendChild(BuildDMXml(doc, "MCRepWakeOnLAN", (iMCRepWOL == 0) ? "false" : "true"));                       
            el7.AppendChild(BuildDMXml(doc, "WakeOnLANSleep", iWOLSleep.ToString()));
            el7.AppendChild(BuildDMXml(doc, "CustomMessageTimeout", iCustomMessageTimeout.ToString()));
            root.AppendChild(el7);
            // The document gets its one root here, after all children have been built.
            doc.AppendChild(root);

            // The XML text is prefixed with a UTF-8 declaration and two spaces, then passed with
            // type iType + 8, so iType 1 is stored as 9. The date argument is the current local
            // time.
            return AddAgentBehavior(false, sName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>  " + DorteRen.Utility.XmlStuff.ConvertXmlDocToString2(doc), iType+8, 0, iUser, "", 
                DateTime.Now, "", "", "", 0);
        }

        /// <summary>
        /// Creates one &lt;p&gt;&lt;Name&gt;…&lt;/Name&gt;&lt;Val&gt;…&lt;/Val&gt;&lt;/p&gt;
        /// element owned by doc but not attached; the caller must append it. Example:
        /// ("MaxThreads", "5") yields
        /// &lt;p&gt;&lt;Name&gt;MaxThreads&lt;/Name&gt;&lt;Val&gt;5&lt;/Val&gt;&lt;/p&gt;.
        /// </summary>
        private XmlElement BuildDMXml(XmlDocument doc, string sName, string sValue)
        {
            XmlElement el1 = doc.CreateElement("p");
            XmlElement el2 = doc.CreateElement("Name");
            el2.InnerText = sName;
            XmlElement el3 = doc.CreateElement("Val");
            el3.InnerText = sValue;
            el1.AppendChild(el2);
            el1.AppendChild(el3);
            return el1;
        }
 
        /// <summary>
        /// Adds or finds a delivery method through the table-based overload below. It then writes
        /// five deferral and user-interaction columns that the overload does not handle.
        /// </summary>
        public int AddDeliveryMethod(bool bOverwrite, int iUser, int iMulticastOptions_Idn, int iType, string sName, string sDescription, 
            int iBandwidthOptions, int iHideAllFeedback, int iAllowCancel, int iShowFullUI, 
            int iOnlyDownloadFromPeer, int iUseDynamicBandwidth, int iMinDynamicBandwidth, int iPeerPacketDelay, int iSourcePacketDelay, 
            int iRebootOption, int iDelayUntilLogin, int iAllowUserDelay, int iUseCustomMessage, string sCustomMessage, 
            int iCustomMessageTimeout, int iMaxDistThreads, int iAPMType, int iAPMFrequency, int iAPMPeriodicPeriod, 
            int iOSDowngrade, int iClientDowngrade, int iDiscoveryRetries, int iDiscoveryTimeout, 
            int iSubnetBroadcastTimeout, int iIsSubnetBroadcastDisabled, int iIsDNSWINSLookupDisabled, 
            int iDiscoveryMethod, int iSADPercentage, int iDeferral, int iMaxDeferrals, int iWaitForUser, int iDefaultActionTimeout, int iDisplayToUser)
        {
            // These 34 arguments select the overload that ends at iSADPercentage. The remaining
            // five arguments are applied by the UPDATE below.
            int rc = AddDeliveryMethod(bOverwrite, iUser, iMulticastOptions_Idn, iType, sName, sDescription, 
            iBandwidthOptions, iHideAllFeedback, iAllowCancel, iShowFullUI, 
            iOnlyDownloadFromPeer, iUseDynamicBandwidth, iMinDynamicBandwidth, iPeerPacketDelay, iSourcePacketDelay, 
            iRebootOption, iDelayUntilLogin, iAllowUserDelay, iUseCustomMessage, sCustomMessage, 
            iCustomMessageTimeout, iMaxDistThreads, iAPMType, iAPMFrequency, iAPMPeriodicPeriod, 
            iOSDowngrade, iClientDowngrade, iDiscoveryRetries, iDiscoveryTimeout, 
            iSubnetBroadcastTimeout, iIsSubnetBroadcastDisabled, iIsDNSWINSLookupDisabled, 
            iDiscoveryMethod, iSADPercentage);

            // Runs whenever an identity came back: after an insert, after an overwrite, or when an
            // existing row was found and bOverwrite was false. In every one of these cases the
            // five columns are replaced.
            if (rc != NOT_EXIST)
            {
                // Values go in as integers, e.g. iDeferral 30 and iMaxDeferrals 3 give
                // "DeferralSnoozeTime = 30, MaximumNumberOfDeferrals = 3".
                string sql = "UPDATE DeliveryMethod SET DeferralSnoozeTime = " + iDeferral.ToString() + ", MaximumNumberOfDeferrals = " + iMaxDeferrals.ToString() + ", WaitForUserResponse = " + iWaitForUser.ToString() +
                    ", DefaultTimeoutAction = " + iDefaultActionTimeout.ToString() + ", DisplayResultToUser = " + iDisplayToUser.ToString() + " WHERE DeliveryMethod_Idn = " + rc.ToString();
                Execute_Statement(sql);
            }

            // This is NOT_EXIST when the base overload neither found nor inserted a row; otherwise
            // it is the DeliveryMethod_Idn.
            return rc;
        }

        /// <summary>
        /// Finds a delivery method by name among one console user's rows and updates it when
        /// bOverwrite is set. If the look-up throws, it inserts the row instead. Returns the
        /// DeliveryMethod_Idn or NOT_EXIST.
        /// </summary>
        public int AddDeliveryMethod(bool bOverwrite, int iUser, int iMulticastOptions_Idn, int iType, string sName, string sDescription, 
            int iBandwidthOptions, int iHideAllFeedback, int iAllowCancel, int iShowFullUI, 
            int iOnlyDownloadFromPeer, int iUseDynamicBandwidth, int iMinDynamicBandwidth, int iPeerPacketDelay, int iSourcePacketDelay, 
            int iRebootOption, int iDelayUntilLogin, int iAllowUserDelay, int iUseCustomMessage, string sCustomMessage, 
            int iCustomMessageTimeout, int iMaxDistThreads, int iAPMType, int iAPMFrequency, int iAPMPeriodicPeriod, 
            int iOSDowngrade, int iClientDowngrade, int iDiscoveryRetries, int iDiscoveryTimeout, 
            int iSubnetBroadcastTimeout, int iIsSubnetBroadcastDisabled, int iIsDNSWINSLookupDisabled, 
            int iDiscoveryMethod, int iSADPercentage)
        {
            int rc = NOT_EXIST;
            // Name is a ? marker, so its text is passed as a value, while the user id is a number
            // written into the statement. Two users may each own a method with the same name.
            string sql = "SELECT DeliveryMethod_Idn FROM DeliveryMethod WHERE Name = ? AND ConsoleUser_Idn = " + iUser.ToString(); 
            
            try
            {
                // Any exception from the look-up, or from converting its result, is treated as "no
                // existing row" and sends control to the insert in the catch block.
                rc = Convert.ToInt32(Get_Single_Value_Param(sql, "Name", sName));
                // Without bOverwrite, an existing row is returned unchanged.
                if (bOverwrite)
                {
                    // Only Description and CustomMessage are markers; every other column is set
                    // from an integer argument.
                    sql = "UPDATE DeliveryMethod SET MulticastOptions_Idn = " + iMulticastOptions_Idn.ToString() + ", Type = " + iType.ToString() +
                        ", Description = ?, BandwidthOptions = " + iBandwidthOptions.ToString() + ", HideAllFeedback = " + iHideAllFeedback.ToString() + ", AllowCancel = " + iAllowCancel.ToString() + ", ShowFullUI = " + iShowFullUI.ToString() +
                        ", OnlyDownloadFromPeer = " + iOnlyDownloadFromPeer.ToString() + ", UseDynamicBandwidth = " + iUseDynamicBandwidth.ToString() + ", MinDynamicBandwidth = " + iMinDynamicBandwidth.ToString() + 
                        ", PeerPacketDelay = " + iPeerPacketDelay.ToString() + ", SourcePacketDelay = " + iSourcePacketDelay.ToString() + ", RebootOption = " + iRebootOption.ToString() + ", DelayUntilLogin = " + iDelayUntilLogin.ToString() +
                        ", AllowUserDelay = " + iAllowUserDelay.ToString() + ", UseCustomMessage = " + iUseCustomMessage.ToString() + 
                        ", CustomMessage = ?, CustomMessageTimeout = " + iCustomMessageTimeout.ToString() + ", MaxDistThreads = " + iMaxDistThreads.ToString() + 
                        ", APMType = " + iAPMType.ToString() + ", APMFrequency = " + iAPMFrequency.ToString() + ", APMPeriodicPeriod = " + iAPMPeriodicPeriod.ToString() +
                        ", OSDowngrade = " + iOSDowngrade.ToString() + ", ClientDowngrade = " + iClientDowngrade.ToString() + 
                        ", DiscoveryRetries = " + iDiscoveryRetries.ToString() + ", DiscoveryTimeout = " + iDiscoveryTimeout.ToString() + ", SubnetBroadcastTimeout = " + iSubnetBroadcastTimeout.ToString() + 
                        ", IsSubnetBroadcastDisabled = " + iIsSubnetBroadcastDisabled.ToString() + ", IsDNSWINSLookupDisabled = " + iIsDNSWINSLookupDisabled.ToString() + 
                        ", DiscoveryMethod = " + iDiscoveryMethod.ToString() + " , SADPercentage = " + iSADPercentage.ToString() + " WHERE DeliveryMethod_Idn = " + rc.ToString();
                    // The name array follows the marker order in the statement: Description first,
                    // then CustomMessage. The update's result is not checked, because rc already
                    // holds the id that was found.
                    Execute_Param(sql, new string[] {"Description", "CustomMessage"}, new string[] {sDescription, sCustomMessage});
                }
            }
            catch
            {
                // The two inserts differ only in the key column: the Oracle form lists
                // DeliveryMethod_Idn and gives it 0, while the other leaves the column out. Both
                // have three markers, for Name, Description and CustomMessage in that order.
                if (IsOracle)
			        sql = "INSERT INTO DeliveryMethod(DeliveryMethod_Idn, ConsoleUser_Idn, MulticastOptions_Idn, Type, Name, Description " +
                        ", BandwidthOptions, HideAllFeedback, AllowCancel, ShowFullUI, " + 
                        "OnlyDownloadFromPeer, UseDynamicBandwidth, MinDynamicBandwidth, PeerPacketDelay, SourcePacketDelay, " +
                        "RebootOption, DelayUntilLogin, AllowUserDelay, UseCustomMessage, CustomMessage, " + 
                        "CustomMessageTimeout, MaxDistThreads, APMType, APMFrequency, APMPeriodicPeriod, " +
                        "OSDowngrade, ClientDowngrade, DiscoveryRetries, DiscoveryTimeout, " +
                        "SubnetBroadcastTimeout, IsSubnetBroadcastDisabled, IsDNSWINSLookupDisabled, DiscoveryMethod, SADPercentage) VALUES (0, " + iUser.ToString() + "," + iMulticastOptions_Idn.ToString() + 
                        ", " + iType.ToString() + ", ?, ?, " + iBandwidthOptions.ToString() + ", " + iHideAllFeedback.ToString() + ", " + iAllowCancel.ToString() + ", " + iShowFullUI.ToString() + ", " +
                        iOnlyDownloadFromPeer.ToString() + ", " + iUseDynamicBandwidth.ToString() + ", " + iMinDynamicBandwidth.ToString() + ", " + iPeerPacketDelay.ToString() + ", " + iSourcePacketDelay.ToString() + ", " +
                        iRebootOption.ToString() + ", " + iDelayUntilLogin.ToString() + ", " + iAllowUserDelay.ToString() + ", " + 
                        iUseCustomMessage.ToString() + ", ?, " + iCustomMessageTimeout.ToString() + 
                        ", " + iMaxDistThreads.ToString() + ", " + iAPMType.ToString() + ", " + iAPMFrequency.ToString() + ", " + iAPMPeriodicPeriod.ToString() + ", " +
                        iOSDowngrade.ToString() + ", " + iClientDowngrade.ToString() + ", " + iDiscoveryRetries.ToString() + ", " + iDiscoveryTimeout.ToString() + ", " +
                        iSubnetBroadcastTimeout.ToString() + ", " + iIsSubnetBroadcastDisabled.ToString() + ", " + iIsDNSWINSLookupDisabled.ToString() + ", " +
                        iDiscoveryMethod.ToString() + ", " + iSADPercentage.ToString() + ")";
                else
                    sql = "INSERT INTO DeliveryMethod(ConsoleUser_Idn, MulticastOptions_Idn, Type, Name, Description " +
                        ", BandwidthOptions, HideAllFeedback, AllowCancel, ShowFullUI, " + 
                        "OnlyDownloadFromPeer, UseDynamicBandwidth, MinDynamicBandwidth, PeerPacketDelay, SourcePacketDelay, " +
                        "RebootOption, DelayUntilLogin, AllowUserDelay, UseCustomMessage, CustomMessage, " + 
                        "CustomMessageTimeout, MaxDistThreads, APMType, APMFrequency, APMPeriodicPeriod, " +
                        "OSDowngrade, ClientDowngrade, DiscoveryRetries, DiscoveryTimeout, " +
                        "SubnetBroadcastTimeout, IsSubnetBroadcastDisabled, IsDNSWINSLookupDisabled, DiscoveryMethod, SADPercentage) VALUES (" + iUser.ToString() + "," + iMulticastOptions_Idn.ToString() + 
                        ", " + iType.ToString() + ", ?, ?, " + iBandwidthOptions.ToString() + ", " + iHideAllFeedback.ToString() + ", " + iAllowCancel.ToString() + ", " + iShowFullUI.ToString() + ", " +
                        iOnlyDownloadFromPeer.ToString() + ", " + iUseDynamicBandwidth.ToString() + ", " + iMinDynamicBandwidth.ToString() + ", " + iPeerPacketDelay.ToString() + ", " + iSourcePacketDelay.ToString() + ", " +
                        iRebootOption.ToString() + ", " + iDelayUntilLogin.ToString() + ", " + iAllowUserDelay.ToString() + ", " + 
                        iUseCustomMessage.ToString() + ", ?, " + iCustomMessageTimeout.ToString() + 
                        ", " + iMaxDistThreads.ToString() + ", " + iAPMType.ToString() + ", " + iAPMFrequency.ToString() + ", " + iAPMPeriodicPeriod.ToString() + ", " +
                        iOSDowngrade.ToString() + ", " + iClientDowngrade.ToString() + ", " + iDiscoveryRetries.ToString() + ", " + iDiscoveryTimeout.ToString() + ", " +
                        iSubnetBroadcastTimeout.ToString() + ", " + iIsSubnetBroadcastDisabled.ToString() + ", " + iIsDNSWINSLookupDisabled.ToString() + ", " +
                        iDiscoveryMethod.ToString() + ", " + iSADPercentage.ToString() + ")";
                // After a successful insert, the new row's id is read back by the same name and
                // user. If the insert reports failure, no id is read and rc is returned as it
                // stood.
                if (Execute_Param(sql, new string[] {"Name", "Description", "CustomMessage"}, new string[] {sName, sDescription, sCustomMessage}))
                {
                    sql = "SELECT DeliveryMethod_Idn FROM DeliveryMethod WHERE Name = ? AND ConsoleUser_Idn = " + iUser.ToString(); 
                    rc = Convert.ToInt32(Get_Single_Value_Param(sql, "Name", sName));
                }
            }

            return rc;
        }

        /// <summary>
        /// Registers an LDAP server keyed on its URL alone, using the same flow as the
        /// delivery-method overload: find, optionally overwrite, or insert and re-read. Returns the
        /// APM_LDAP_SERVER_IDN, or -1.
        /// </summary>
        public int AddLDAPServer(bool bOverwrite, string sURL, int iSecurity, string sUser, string sPassword)
        {
            // -1 is returned when the look-up throws and the insert then fails.
            int rc = -1;
            string sql = "SELECT APM_LDAP_SERVER_IDN FROM APM_LDAP_SERVER WHERE LDAP_SERVER_URL = ?";
            
            try
            {
                // A failed look-up, including one that fails while converting the result, leads to
                // the insert below.
                rc = Convert.ToInt32(Get_Single_Value_Param(sql, "LDAP_SERVER_URL", sURL));
                if (bOverwrite)
                {
                    // Overwriting replaces the security level, user name and password; the URL is
                    // the key and stays as it is.
                    sql = "UPDATE APM_LDAP_SERVER SET LDAP_SECURITY = " + iSecurity.ToString() + ", LDAP_USERNAME = ?, LDAP_PASSWORD = ? WHERE APM_LDAP_SERVER_IDN = " + rc.ToString();
                    Execute_Param(sql, new string[] {"LDAP_USERNAME", "LDAP_PASSWORD"}, new string[] {sUser, sPassword});
                }
            }
            catch
            {
                // As above, only the Oracle form supplies 0 for the key column. The markers take
                // URL, user name and password in that order.
                if (IsOracle)
			        sql = "INSERT INTO APM_LDAP_SERVER(APM_LDAP_SERVER_IDN, LDAP_SERVER_URL, LDAP_SECURITY, LDAP_USERNAME, LDAP_PASSWORD) VALUES (0, ?, " + iSecurity.ToString() + ", ?, ?)";
                else
                    sql = "INSERT INTO APM_LDAP_SERVER(LDAP_SERVER_URL, LDAP_SECURITY, LDAP_USERNAME, LDAP_PASSWORD) VALUES (?, " + iSecurity.ToString() + ", ?, ?)";
                if (Execute_Param(sql, new string[] {"LDAP_SERVER_URL", "LDAP_USERNAME", "LDAP_PASSWORD"}, new string[] {sURL, sUser, sPassword}))
                {
                    // The row is re-read by URL so the caller gets the id assigned to the new row.
                    sql = "SELECT APM_LDAP_SERVER_IDN FROM APM_LDAP_SERVER WHERE LDAP_SERVER_URL = ?";
                    rc = Convert.ToInt32(Get_Single_Value_Param(sql, "LDAP_SERVER_URL", sURL));
                }
            }

            return rc;

        }

        /// <summary>
        /// Inserts a policy query without checking for an existing one of the same name, so
        /// repeated calls add more rows. Returns the highest APM_POLICY_QUERY_IDN carrying that
        /// name, or -1 when the insert fails.
        /// </summary>
        public int AddAPMQuery(int iType, string sName, int iLDAPServer, string sCmd, string sRoot)
        {
            int rc = -1;
            string sql = "SELECT APM_POLICY_QUERY_IDN FROM APM_POLICY_QUERY WHERE QUERY_NAME = ?";
                // Oracle inserts give the key column 0; other databases leave it out. Type and
                // LDAP server id are numbers in the text, while name, command and root are
                // markers, in that order.
                if (IsOracle)
			        sql = "INSERT INTO APM_POLICY_QUERY(APM_POLICY_QUERY_IDN, QUERY_TYPE, QUERY_NAME, LDAP_SERVER_DBID, QUERYCMD, QUERYROOT) VALUES (0, " + iType.ToString() + ", ?, " + 
                        iLDAPServer.ToString() + ", ?, ?)";
                else
                    sql = "INSERT INTO APM_POLICY_QUERY(QUERY_TYPE, QUERY_NAME, LDAP_SERVER_DBID, QUERYCMD, QUERYROOT) VALUES (" + iType.ToString() + ", ?, " + 
                        iLDAPServer.ToString() + ", ?, ?)";
            if (Execute_Param(sql, new string[] {"QUERY_NAME", "QUERYCMD", "QUERYROOT"}, new string[] {sName, sCmd, sRoot}))
            {
                // MAX picks the highest id among rows that share the name, e.g. ids 4 and 9 both
                // named X give 9.
                sql = "SELECT MAX(APM_POLICY_QUERY_IDN) FROM APM_POLICY_QUERY WHERE QUERY_NAME = ?";
                rc = Convert.ToInt32(Get_Single_Value_Param(sql, "QUERY_NAME", sName));
            }

            return rc;

        }

        /// <summary>
        /// Works like the five-argument AddAPMQuery but also stores QUERYATTR. It does nothing for
        /// databases older than version 9.2.
        /// </summary>
        public int AddAPMQuery(int iType, string sName, int iLDAPServer, string sCmd, string sRoot, string sQueryAttr)
        {
            int rc = -1;
            // Returns -1 without any database call when Version is below V9_2.
            if (Version < Database_Version.V9_2)  return rc;
            string sql = "";
            if (IsOracle)
			    sql = "INSERT INTO APM_POLICY_QUERY(APM_POLICY_QUERY_IDN, QUERY_TYPE, QUERY_NAME, LDAP_SERVER_DBID, QUERYCMD, QUERYROOT, " +
                        "QUERYATTR) VALUES (0, " + iType.ToString() + ", ?, " + 
                        iLDAPServer.ToString() + ", ?, ?, ?)";
            else
                sql = "INSERT INTO APM_POLICY_QUERY(QUERY_TYPE, QUERY_NAME, LDAP_SERVER_DBID, QUERYCMD, QUERYROOT, QUERYATTR) VALUES (" + iType.ToString() + ", ?, " + 
                        iLDAPServer.ToString() + ", ?, ?, ?)";
            // Four markers are filled in order: name, command, root, then attribute.
            if (Execute_Param(sql, new string[] {"QUERY_NAME", "QUERYCMD", "QUERYROOT", "QUERYATTR"}, new string[] {sName, sCmd, sRoot, sQueryAttr}))
            {
                sql = "SELECT MAX(APM_POLICY_QUERY_IDN) FROM APM_POLICY_QUERY WHERE QUERY_NAME = ?";
                rc = Convert.ToInt32(Get_Single_Value_Param(sql, "QUERY_NAME", sName));
            }

            return rc;
        }

        /// <summary>
        /// Stores a policy configuration keyed on its GUID. It finds the row and optionally
        /// overwrites its five descriptive fields, or inserts it when the look-up throws. Returns
        /// APM_POLICY_CFG_IDN, or -1.
        /// </summary>
        public int AddAPMCfg(bool bOverwrite, string sGUID, string sName, string sInfo, string sPkgType, string sCat, string sCmdLine)
        {
            int rc = -1;
            string sql = "SELECT APM_POLICY_CFG_IDN FROM APM_POLICY_CFG WHERE POLICY_GUID = ?";
            try
            {
                // Any failure here, including converting the result, leads to the insert in the
                // catch block.
                rc = Convert.ToInt32(Get_Single_Value_Param(sql, "POLICY_GUID", sGUID));
                if (bOverwrite)
                {
                    // Every column set here is a marker, so all five values are bound in the order
                    // listed in the name array.
                    sql = "UPDATE APM_POLICY_CFG SET POLICY_NAME = ?, POLICY_INFO = ?, POLICY_PKG_TYPE = ?, " + 
                        " POLICY_CAT = ?, POLICY_CMD_LINE = ? WHERE APM_POLICY_CFG_IDN = " + rc.ToString();
                    Execute_Param(sql, new string[] {"POLICY_NAME", "POLICY_INFO", "POLICY_PKG_TYPE", "POLICY_CAT", "POLICY_CMD_LINE" }, new string[] {sName, sInfo, sPkgType, sCat, sCmdLine});
                }
            }
            catch
            {
                // Both forms have six markers; only the Oracle form adds the key column with 0.
                if (IsOracle)
			        sql = "INSERT INTO APM_POLICY_CFG(APM_POLICY_CFG_IDN, POLICY_GUID, " +
                        "POLICY_NAME, POLICY_INFO, POLICY_PKG_TYPE, POLICY_CAT, POLICY_CMD_LINE) VALUES (0, ?, " +
                        "?, ?, ?, ?, ?)";
                else
                    sql = "INSERT INTO APM_POLICY_CFG(POLICY_GUID, " +
                        "POLICY_NAME, POLICY_INFO, POLICY_PKG_TYPE, POLICY_CAT, POLICY_CMD_LINE) VALUES (?, " +
                        "?, ?, ?, ?, ?)";
                if (Execute_Param(sql, new string[] {"POLICY_GUID", "POLICY_NAME", "POLICY_INFO", "POLICY_PKG_TYPE", "POLICY_CAT", "POLICY_CMD_LINE" }, 
                    new string[] {sGUID, sName, sInfo, sPkgType, sCat, sCmdLine}))
                {
                     // On Oracle, the new id is read with the GUID written into the statement as a
                     // literal. Each single quote is doubled so the value stays inside its quotes,
                     // e.g. a'b becomes 'a''b'. Other databases use a marker.
                     if (IsOracle)
                     {
                         sql = "SELECT APM_POLICY_CFG_IDN FROM APM_POLICY_CFG WHERE POLICY_GUID = '" + (sGUID == null ? null : sGUID.Replace("'", "''")) + "'";
                         rc = Convert.ToInt32(Get_SingleValue(sql));
                     }
                    else
                    {
                        sql = "SELECT APM_POLICY_CFG_IDN FROM APM_POLICY_CFG WHERE POLICY_GUID = ?";
                        rc = Convert.ToInt32(Get_Single_Value_Param(sql, "POLICY_GUID", sGUID));
                    }
                   
                }
            }

            return rc;

        }

        /// <summary>
        /// Adds a policy user through the two-argument AddAPMUser. When that returns an id other
        /// than NOT_EXIST, it also sets the row's CANONICAL_NAME. The id is returned either way.
        /// </summary>
        public int AddAPMUser(string sName, int iType, string sCanon)
        {
            int rc = AddAPMUser(sName, iType);
            if (rc != NOT_EXIST)
            {
                string sql = "UPDATE APM_POLICY_USERS SET CANONICAL_NAME = ? WHERE APM_POLICY_USERS_IDN = " + rc.ToString();
                // The single-parameter form of Execute_Param binds sCanon to the statement's one
                // marker.
                Execute_Param(sql, "CANONICAL_NAME", sCanon);
            }
            return rc;
        }
    }
}
