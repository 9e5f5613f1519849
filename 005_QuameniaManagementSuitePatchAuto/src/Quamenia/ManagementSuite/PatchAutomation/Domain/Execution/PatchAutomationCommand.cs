using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Execution
{
    /// <summary>
    /// A queued command (table PatchAutomationCommand): the command object is kept serialized (base64
    /// of its binary form) and made again when the dispatcher reads the row.
    /// </summary>
    public class PatchAutomationCommand : Exportable
    {
        private IPatchAutomationCommand _commandInstance;

        [EColumn] public CommandStatus Status { get; set; }
        [EColumn] public int ReceiverId { get; set; }
        [EColumn] public DateTime? StartTime { get; set; }

        private string _commandData;

        /// <summary>The command object as stored; it is made again only when CommandInstance is read.</summary>
        [EColumn]
        public string CommandData
        {
            get
            {
                if (_commandInstance == null) return _commandData;
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, _commandInstance);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            set { _commandData = value; _commandInstance = null; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IPatchAutomationCommand CommandInstance
        {
            get
            {
                if (_commandInstance == null && !string.IsNullOrEmpty(_commandData))
                    using (var stream = new MemoryStream(Convert.FromBase64String(_commandData)))
                        _commandInstance = (IPatchAutomationCommand)new BinaryFormatter().Deserialize(stream);
                return _commandInstance;
            }
            set { _commandInstance = value; StartTime = value?.StartTime; }
        }
    }
}
