using System;

namespace Connectivity.Services.LifeCyclesAndRevisions
{
    /// <summary>A state of a lifecycle: its id, its name now and the name it was given first.</summary>
    public interface ILifeCycleState
    {
        long Id { get; }
        string Name { get; }
        string DefaultName { get; }
    }

    /// <summary>A revision whose lifecycle gives it an effectivity: from when it is in effect until when.</summary>
    public interface ILifeCycleControlled
    {
        string Number { get; }

        /// <summary>When the revision comes into effect.</summary>
        DateTime EffectiveDate { get; set; }

        /// <summary>When the revision goes out of effect; DateTime.MinValue while that is not set.</summary>
        DateTime ExpireDate { get; set; }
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
