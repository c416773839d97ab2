using Connectivity.Request.Foundation.Currency;

namespace Connectivity.Request.Foundation
{
    /// <summary>A link between two entities, such as a file version and one that uses it.</summary>
    public class EntityRelationship
    {
        public EntityRelationship(IEntity parent, IEntity child)
        {
            Parent = new EntityRelationshipEnd(parent);
            Child = new EntityRelationshipEnd(child);
        }

        /// <summary>The side that uses the other.</summary>
        public EntityRelationshipEnd Parent { get; private set; }
        public EntityRelationshipEnd Child { get; private set; }
    }

    /// <summary>One side of a relationship.</summary>
    public class EntityRelationshipEnd
    {
        public EntityRelationshipEnd(IEntity entity)
        {
            Entity = entity;
        }

        public IEntity Entity { get; private set; }
    }
}
