/*
 * Provides task storage through the shared base service and builds a default task template from an
 * XML settings resource.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Resources;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using CyviVia.ManagementSuite.Data;
using System.IO;
using System.Xml.Serialization;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution
{
    public class TaskService : ServiceBase<ETask>, ITaskService
    {        
        private string DefaultTaskSettings
        {
            get
            {
                return Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.DefaultTaskSettings;
            }
        }

        /// <summary>
        /// Each call deserializes the resource again, so every caller gets an independent ETask it
        /// can change. The serializer is given the exportable types so that derived types inside
        /// the XML can be read. Only overrides, client policy, UI and task type are copied; other
        /// ETask members keep their defaults.
        /// </summary>
        public ETask GetDefaultTaskTemplate()
        {
            var serializer = new XmlSerializer(typeof(OverridesContainer), ExportableContainer.PossibleExportableTypes);

            var result = new ETask();
            using (var reader = new StringReader(DefaultTaskSettings))
            {
                var container = serializer.Deserialize(reader) as OverridesContainer;
                result.Overrides = container.Overrides;
                result.ClientPolicy = container.ClientPolicy;
                result.UI = container.UI;
                result.TaskType = container.TaskType;

                return result;
            }
        }
    }
}
