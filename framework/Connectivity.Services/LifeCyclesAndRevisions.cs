namespace Connectivity.Services.LifeCyclesAndRevisions
{
    /// <summary>A state of a lifecycle: its id, its name now and the name it was given first.</summary>
    public interface ILifeCycleState
    {
        long Id { get; }
        string Name { get; }
        string DefaultName { get; }
    }

    /// <summary>Where a lifecycle-controlled revision stands against its effectivity.</summary>
    public enum LifeCycleControlledEffectivity
    {
        NotEffective,
        Pending,
        Effective,
        Superceded,
        Expired
    }
}
