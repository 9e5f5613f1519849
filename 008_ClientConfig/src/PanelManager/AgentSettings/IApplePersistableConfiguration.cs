/*
 * Describes a configuration with content, name and integer ID accessors, plus saving, and a
 * deletion attempt that also hands back a list of behaviors.
 */
using System.Collections.Generic;

namespace PanelManager.AgentSettings
{
    public interface IApplePersistableConfiguration
    {
        string GetContent();
        void SetContent(string content);
        string GetName();
        void SetName(string name);
        int GetID();
        void SetID(int id);
        string GetDisplayName();
        bool Save();
        bool TryDelete(out List<IApplePersistableBehavior> inUseBy);
    }
}
