using System;
using System.Collections.Generic;

namespace Connectivity.Services.LifeCyclesAndRevisions
{
    /// <summary>A state of a lifecycle: its id, its name now and the name it was given first.</summary>
    public interface ILifeCycleState
    {
        long Id { get; }
        string Name { get; set; }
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

    /// <summary>What a lifecycle transition does besides changing the state.</summary>
    public interface ILifeCycleAction
    {
        long Id { get; }
        string Name { get; }
    }

    public class LifeCycleAction : ILifeCycleAction
    {
        public LifeCycleAction(long id, string name)
        {
            Id = id;
            Name = name;
        }

        public long Id { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A transition of a lifecycle, as the lifecycle dialog lists it.</summary>
    public class LifeCycleDefEx
    {
        public string FromState { get; set; }
        public string ToState { get; set; }
        public string Description { get; set; }
        public string LifecycleType { get; set; }
        public long FromStateId { get; set; }
        public long ToStateId { get; set; }

        /// <summary>The short text that names the transition in the dialog that edits it.</summary>
        [System.ComponentModel.Browsable(false)]
        public string HintLabel { get; private set; }

        public void SetHintLabel(string hintLabel)
        {
            HintLabel = hintLabel;
        }
    }

    /// <summary>The lifecycles of a kind of entity and the actions of their transitions, for the lifecycle dialog.</summary>
    public interface ILifeCycleController
    {
        /// <summary>The names of the lifecycle definitions to choose from; null when there is one.</summary>
        List<string> GetLifeCycleDefNames();
        List<LifeCycleDefEx> GetLifeCycleExtDefs(string defName);
        List<ILifeCycleAction> GetLifeCycleActions();
        string GetActionDescription(long actionId);
        long GetLifeCycleTransitionAction(LifeCycleDefEx transitionDef);
        void SetLifeCycleTransitionAction(LifeCycleDefEx transitionDef, long oldAction, long action);
    }
}
