namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    /// <summary>Something a task is targeted at.</summary>
    public abstract class Target
    {
        public int Id { get; protected set; }
        public string Name { get; protected set; }
    }
}
