namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities
{
    /// <summary>A category of an entity class, such as an item type.</summary>
    public class EntityCategory
    {
        public EntityCategory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
