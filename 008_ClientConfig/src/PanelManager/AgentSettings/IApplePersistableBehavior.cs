/*
 * Describes a named, owned behavior whose selected persistable configurations can be read as a
 * list and replaced wholesale.
 */
using System.Collections.Generic;

namespace PanelManager.AgentSettings
{
    public interface IApplePersistableBehavior
    {
        List<IApplePersistableConfiguration> GetSelectedConfigurations();
        void SetSelectedConfigurations(List<IApplePersistableConfiguration> configurations);
        string GetName();
        string GetOwner();
    }
}
