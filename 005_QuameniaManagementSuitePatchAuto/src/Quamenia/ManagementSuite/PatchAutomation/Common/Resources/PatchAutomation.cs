/*
 * Strings of patch automation (PatchAutomation.resx): notification mail texts and the default
 * settings of the repair task.
 */
using System.Globalization;
using System.Resources;

namespace Quamenia.ManagementSuite.PatchAutomation.Common.Resources
{
    public static class PatchAutomation
    {
        /// <summary>
        /// Created on the first read of ResourceManager from the resource with this full base name
        /// in this assembly, and reused after that. Every string property reads through it.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResourceManager("Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation", typeof(PatchAutomation).Assembly);
                return _resourceManager;
            }
        }

        /// <summary>
        /// Culture is null until it is set. With null, ResourceManager.GetString uses the current
        /// UI culture of the calling thread. Setting it changes the language of every later read.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// GetString returns null for a name the resources lack, so a missing entry shows up as a
        /// null property value rather than as an exception.
        /// </summary>
        private static string Get(string name) => ResourceManager.GetString(name, Culture);

        /// <summary>
        /// nameof makes each resource key equal to its property name. Renaming a property therefore
        /// changes the key it looks up, and the .resx entry must be renamed to match. Each read
        /// looks the value up again; nothing is cached.
        /// </summary>
        public static string DefaultTaskSettings => Get(nameof(DefaultTaskSettings));
        public static string InternationalLanguageTag => Get(nameof(InternationalLanguageTag));
        public static string Notification_Subject => Get(nameof(Notification_Subject));
        public static string Notification_MessageHeader => Get(nameof(Notification_MessageHeader));
        public static string Notification_MessageSignature => Get(nameof(Notification_MessageSignature));
        public static string Notification_Started => Get(nameof(Notification_Started));
        public static string Notification_StartedMessage => Get(nameof(Notification_StartedMessage));
        public static string Notification_Completed => Get(nameof(Notification_Completed));
        public static string Notification_CompletedMessage => Get(nameof(Notification_CompletedMessage));
        public static string Notification_ApprovalNeeded => Get(nameof(Notification_ApprovalNeeded));
        /// <summary>
        /// The key looked up is exactly "Notification_ApproveNeededMessage", which differs in
        /// wording from the key of Notification_ApprovalNeeded.
        /// </summary>
        public static string Notification_ApproveNeededMessage => Get(nameof(Notification_ApproveNeededMessage));
        public static string Vulnerabilities_Patch => Get(nameof(Vulnerabilities_Patch));
    }
}
