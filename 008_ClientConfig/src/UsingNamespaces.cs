/*
 * Namespaces that files of this part name in using directives but take no type from. They are
 * declared here, empty, so those directives resolve.
 */
namespace CyviVia.ManagementSuite.Security { }
namespace CyviVia.ManagementSuite.Versioning { }
namespace CyviVia.ManagementSuite.ldConstants { }
namespace CyviVia.ManagementSuite.FilePathCollector { }
namespace CyviVia.ManagementSuite.ConfigWriter { }
namespace CyviVia.ManagementSuite.Data.InvComposite { }
namespace CyviVia.Alerting { }
namespace PanelObjectInterface { }
namespace AlertBiz { }
namespace ldPropertySheet { }
namespace InventoryPanelHelpers { }
namespace CommonAgentSettingsProvider { }
namespace CyviVia.ManagementSuite.PatchBiz.AgentBehaviors { }
