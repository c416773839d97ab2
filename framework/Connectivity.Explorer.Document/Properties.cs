using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.ClientShared.Doc.Presentation.API.Dialogs;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Common.Currency;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Request.Common.Currency
{
    /// <summary>A message about a request for an entity: its title and its text.</summary>
    public class RequestStringInformation
    {
        public RequestStringInformation(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
    }
}

namespace Connectivity.ClientShared.Doc.Presentation.API.Dialogs
{
    /// <summary>What became of one property of one entity in a bulk edit.</summary>
    public class Result
    {
        /// <summary>
        /// Save makes a Result with no property name and no values for an entity it could not
        /// reserve.
        /// </summary>
        public Result(string entityName, string propertyName, bool success, object oldValue, object newValue, string message)
        {
            EntityName = entityName;
            PropertyName = propertyName;
            Success = success;
            OldValue = oldValue;
            NewValue = newValue;
            Message = message;
        }

        public string EntityName { get; private set; }
        public string PropertyName { get; private set; }
        public bool Success { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        public string Message { get; private set; }
    }
}

namespace Connectivity.Explorer.Document
{
    /// <summary>
    /// What the bulk property editor needs of a kind of entity: more entities to add, reserving
    /// them for the edit, which properties may be edited, writing the changes and releasing the
    /// reservations. Modules register one per explorer object class in CommonApp.Services.
    /// </summary>
    public interface IEditPropertiesProvider
    {
        string GetAddMenuText();
        List<IEntity> GetEntitiesToAdd();
        /// <summary>
        /// Save matches the entities returned to its own by EntityMasterId, not by reference.
        /// Refused entities come back in restrictions with their message, and Save reports them as
        /// failures.
        /// </summary>
        List<IEntity> ReserveEntities(List<IEntity> entitiesToReserve, out Dictionary<IEntity, RequestStringInformation> restrictions);
        List<IEntity> RemoveReservations(List<IEntity> entities);
        bool IsPropertyEditableForEntity(IEntity entity, PropertyDefinition propertyDefinition);
        /// <summary>
        /// Save uses only the results; it ignores the entity returned.
        /// </summary>
        IEntity UpdateEntity(IEntity entity, Dictionary<PropertyDefinition, object> changes, bool syncOnly, string newIterationComment, out List<Result> results);
    }

    /// <summary>Loads property values into the property pane's objects, from the entities they stand for.</summary>
    public static class VerticalGridLoadingUtilities
    {
        /// <summary>
        /// Loads every property of the entity class (but those named in propertiesToIgnore) of the
        /// objects' entities, so many entities per request at most.
        /// </summary>
        public static void BulkLoadPropertyValues(string entityClassId, Func<VerticalGridBoundObject, IEntity> entityOf, IList<VerticalGridBoundObject> boundObjects, List<string> propertiesToIgnore, int maxObjectsPerRequest)
        {
            var request = new GetPropertyDefinitions(entityClassId);
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            // Image properties and those whose system name is in propertiesToIgnore are not
            // loaded; the list must not be null.
            List<PropertyDefinition> definitions = request.Result.Values.Where(d => d.DataType != PropertyDefinition.EDataType.Image && !propertiesToIgnore.Contains(d.SystemName)).ToList();
            // Objects without an entity are skipped and their values are left untouched.
            var objects = boundObjects.Select(b => new KeyValuePair<VerticalGridBoundObject, IEntity>(b, entityOf(b))).Where(p => p.Value != null).ToList();
            // Max(1, …) keeps a batch size of zero or less from stalling the loop. For example,
            // 250 objects at 100 per request take requests of 100, 100 and 50.
            for (int first = 0; first < objects.Count; first += Math.Max(1, maxObjectsPerRequest))
            {
                var part = objects.Skip(first).Take(Math.Max(1, maxObjectsPerRequest)).ToList();
                WS.PropInst[] values = ConnectionManager.Instance.Connection.WebServiceManager.PropertyService.GetProperties(entityClassId,
                    part.Select(p => IterationIdOf(p.Value)).ToArray(), definitions.Select(d => d.Id).ToArray());
                foreach (KeyValuePair<VerticalGridBoundObject, IEntity> pair in part)
                {
                    foreach (PropertyDefinition definition in definitions)
                    {
                        // Matched by iteration id and property id. A property the server returns
                        // no value for is set to null, so every loaded definition gets an entry.
                        WS.PropInst value = values.FirstOrDefault(v => v.EntityId == IterationIdOf(pair.Value) && v.PropDefId == definition.Id);
                        pair.Key.Values[definition] = value != null ? value.Val : null;
                    }
                }
            }
        }

        /// <summary>The id of the version (file) or iteration (item) the entity is.</summary>
        internal static long IterationIdOf(IEntity entity)
        {
            // Anything that is not an ItemRevision is cast to FileVersion, so any other entity
            // type throws InvalidCastException.
            return entity is ItemRevision ? ((ItemRevision)entity).IterationID : ((FileVersion)entity).VersionId;
        }
    }

    /// <summary>A file version as the property pane shows it.</summary>
    public class FileVerticalGridBoundObject : VerticalGridBoundObject
    {
        public FileVerticalGridBoundObject(FileVersionExplorerObject fileVersion)
            : base(fileVersion)
        {
            FileVersion = fileVersion.FileVersion;
        }

        public FileVersion FileVersion { get; private set; }
    }

    /// <summary>The property pane's provider for files: their versions' properties, which are only read here.</summary>
    public class FileVerticalGridProvider : IVerticalGridProvider
    {
        public virtual VerticalGridBoundObject GetBoundObject(object explorerObject)
        {
            if (explorerObject is FileVersionExplorerObject)
                return new FileVerticalGridBoundObject((FileVersionExplorerObject)explorerObject);
            if (explorerObject is FileExplorerObject)
                return new FileVerticalGridBoundObject(new FileVersionExplorerObject(((FileExplorerObject)explorerObject).File.FileVersion));
            return null;
        }

        public IList<WildcardListItem> GetWildcards(IList<VerticalGridBoundObject> boundObjects)
        {
            // One wildcard covering all of them, named by their count, such as "3 files".
            return new List<WildcardListItem> { new WildcardListItem(boundObjects.Count + " files", boundObjects.ToList()) };
        }

        public bool CanEditProperties(IList<VerticalGridBoundObject> boundObjects)
        {
            // File properties are never edited from the pane.
            return false;
        }

        public bool SupportsHeterogeneousEdits
        {
            get { return false; }
        }

        public bool SupportsSelectedPropertyEditing
        {
            get { return false; }
        }

        public void BulkLoadPropertyValues(IList<VerticalGridBoundObject> boundObjects, List<string> propertiesToIgnore, int maxObjectsPerRequest)
        {
            // The bound objects must be the FileVerticalGridBoundObjects that GetBoundObject
            // makes.
            VerticalGridLoadingUtilities.BulkLoadPropertyValues("FILE", b => (IEntity)((FileVerticalGridBoundObject)b).FileVersion, boundObjects, propertiesToIgnore, maxObjectsPerRequest);
        }

        public void EditProperties(IList<VerticalGridBoundObject> boundObjects, List<PropertyDefinition> specificProperties)
        {
            new EditPropertiesCommand(boundObjects.Select(b => (IExplorerObject)b.BoundObject).ToList(), specificProperties).Execute();
        }
    }

    /// <summary>A file linked to an item, as the explorer shows it.</summary>
    public class FileAssociationExplorerObject : IExplorerObject
    {
        public FileAssociationExplorerObject(FileAssociation fileAssociation)
        {
            FileAssociation = fileAssociation;
        }

        public FileAssociation FileAssociation { get; private set; }

        public string Name
        {
            get { return FileAssociation.FileName; }
        }

        public object ContainedObject
        {
            get { return FileAssociation; }
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.genericFile_16x16);
        }
    }

    /// <summary>Reads the file versions that items link.</summary>
    public class FileAssociationManager
    {
        private static readonly FileAssociationManager s_instance = new FileAssociationManager();

        public static FileAssociationManager Instance
        {
            get { return s_instance; }
        }

        public List<FileVersion> GetFileVersionsByIDs(List<long> fileVersionIds)
        {
            return DocServices.Instance.GetFileVersionsByIDs(fileVersionIds.ToArray());
        }
    }

    /// <summary>
    /// Opens the bulk property editor on explorer objects, through the edit provider registered
    /// for their class; without specific properties, every property the provider lets be edited.
    /// </summary>
    public class EditPropertiesCommand
    {
        private readonly IList<IExplorerObject> m_objects;
        private readonly List<PropertyDefinition> m_properties;

        public EditPropertiesCommand(IList<IExplorerObject> objects, List<PropertyDefinition> specificProperties)
        {
            m_objects = objects;
            m_properties = specificProperties;
        }

        public void Execute()
        {
            // An empty selection does nothing.
            if (m_objects.Count == 0)
                return;
            // The provider and the property cache are looked up by the first object's type only;
            // the rest are taken to be of the same class.
            var provider = CommonApp.Instance.Services.Get<IEditPropertiesProvider, Type>(m_objects[0].GetType());
            PropertyProvider properties = ExplorerApp.PropertyManager.GetProviderCache(m_objects[0].GetType());
            if (provider == null || properties == null)
            {
                CommonMessageBox.Show("The properties of " + m_objects[0].Name + " cannot be edited here.", ExplorerApp.Instance.Title);
                return;
            }
            // Without specific properties, the columns are the active, non-system properties in
            // display-name order.
            List<PropertyDefinition> definitions = m_properties ?? properties.Definitions.Values.Where(d => !d.IsSystem && d.Active).OrderBy(d => d.DisplayName).ToList();
            // Objects whose contained object is not an IEntity are left out.
            using (var dialog = new EditPropertiesDialog(provider, m_objects.Select(o => o.ContainedObject).OfType<IEntity>().ToList(), definitions))
                dialog.ShowDialog();
        }
    }

    /// <summary>
    /// The bulk property editor: one row per entity, one column per property; OK reserves the
    /// changed entities, writes each one's changes and releases the reservations, then lists what
    /// became of each change.
    /// </summary>
    public class EditPropertiesDialog : ExplorerDialog
    {
        private readonly IEditPropertiesProvider m_provider;
        private readonly List<PropertyDefinition> m_definitions;
        private readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
        /// <summary>
        /// Keyed by row index. Rows are never removed, since the user cannot delete them, so the
        /// indices stay valid.
        /// </summary>
        private readonly Dictionary<int, Dictionary<PropertyDefinition, object>> m_original = new Dictionary<int, Dictionary<PropertyDefinition, object>>();

        public EditPropertiesDialog(IEditPropertiesProvider provider, List<IEntity> entities, List<PropertyDefinition> definitions)
        {
            m_provider = provider;
            m_definitions = definitions;
            Text = "Edit Properties";
            Size = new Size(640, 380);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            // Column 0 holds the name; property n is in column n + 1.
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", ReadOnly = true });
            foreach (PropertyDefinition definition in definitions)
                m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = definition.DisplayName, Tag = definition });
            AddEntities(entities);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var add = new Button { Text = provider.GetAddMenuText(), AutoSize = true };
            ok.Click += (sender, e) => Save();
            add.Click += (sender, e) => AddEntities(m_provider.GetEntitiesToAdd());
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            buttons.Controls.Add(add);
            Controls.Add(m_grid);
            Controls.Add(buttons);
        }

        private void AddEntities(List<IEntity> entities)
        {
            // An entity whose master already has a row is skipped, even when it is another
            // version.
            var known = m_grid.Rows.Cast<DataGridViewRow>().Select(r => ((IEntity)r.Tag).EntityMasterId).ToList();
            entities = entities.Where(e => !known.Contains(e.EntityMasterId)).ToList();
            // Returning here also keeps entities[0] below from failing on an empty list.
            if (entities.Count == 0)
                return;
            foreach (IEntity entity in entities)
            {
                int row = m_grid.Rows.Add();
                m_grid.Rows[row].Tag = entity;
                m_grid.Rows[row].Cells[0].Value = entity is ItemRevision ? ((ItemRevision)entity).Name : ((FileVersion)entity).Name;
                m_original[row] = new Dictionary<PropertyDefinition, object>();
                for (int n = 0; n < m_definitions.Count; n++)
                    m_grid.Rows[row].Cells[n + 1].ReadOnly = !m_provider.IsPropertyEditableForEntity(entity, m_definitions[n]);
            }
            // the values of the entities' properties, as the property pane loads them
            var bound = m_grid.Rows.Cast<DataGridViewRow>().Skip(m_grid.Rows.Count - entities.Count).Select(r => new EntityBoundObject(r)).ToList();
            // The entity class is taken from the first new entity and used to load all of them.
            // The new rows are the last entities.Count rows of the grid.
            string entityClass = entities[0] is ItemRevision ? "ITEM" : "FILE";
            VerticalGridLoadingUtilities.BulkLoadPropertyValues(entityClass, b => (IEntity)((EntityBoundObject)b).Row.Tag, bound.Cast<VerticalGridBoundObject>().ToList(), new List<string>(), 100);
            foreach (EntityBoundObject b in bound)
            {
                for (int n = 0; n < m_definitions.Count; n++)
                {
                    // Matched by Id because the loader keys values by its own definition objects,
                    // not these. A property it did not load, such as an image, gives null.
                    object value = b.Values.Where(v => v.Key.Id == m_definitions[n].Id).Select(v => v.Value).FirstOrDefault();
                    // The loaded value is kept so that Changes can tell which cells were edited.
                    m_original[b.Row.Index][m_definitions[n]] = value;
                    b.Row.Cells[n + 1].Value = value;
                }
            }
        }

        /// <summary>The changes of each row, typed as their properties are; an entity without changes is left out.</summary>
        private Dictionary<IEntity, Dictionary<PropertyDefinition, object>> Changes()
        {
            var changes = new Dictionary<IEntity, Dictionary<PropertyDefinition, object>>();
            foreach (DataGridViewRow row in m_grid.Rows)
            {
                var changed = new Dictionary<PropertyDefinition, object>();
                for (int n = 0; n < m_definitions.Count; n++)
                {
                    // Compared as text, so a cell edited back to its loaded text counts as
                    // unchanged.
                    string text = Convert.ToString(row.Cells[n + 1].Value);
                    if (text != Convert.ToString(m_original[row.Index][m_definitions[n]]))
                        changed[m_definitions[n]] = Parse(text, m_definitions[n]);
                }
                if (changed.Count > 0)
                    changes[(IEntity)row.Tag] = changed;
            }
            return changes;
        }

        private static object Parse(string text, PropertyDefinition definition)
        {
            // An empty cell becomes null, clearing the property.
            if (string.IsNullOrEmpty(text))
                return null;
            switch (definition.DataType)
            {
                // Parsed in the current culture.
                case PropertyDefinition.EDataType.Numeric: return double.Parse(text);
                case PropertyDefinition.EDataType.DateTime: return DateTime.Parse(text);
                case PropertyDefinition.EDataType.Bool: return bool.Parse(text);
                default: return text;
            }
        }

        private void Save()
        {
            var results = new List<Result>();
            try
            {
                Dictionary<IEntity, Dictionary<PropertyDefinition, object>> changes = Changes();
                Dictionary<IEntity, RequestStringInformation> restrictions;
                // Only entities with changes are reserved.
                List<IEntity> reserved = m_provider.ReserveEntities(changes.Keys.ToList(), out restrictions);
                foreach (KeyValuePair<IEntity, RequestStringInformation> restriction in restrictions)
                    results.Add(new Result(Convert.ToString(m_grid.Rows.Cast<DataGridViewRow>().First(r => r.Tag == restriction.Key).Cells[0].Value), null, false, null, null, restriction.Value.Message));
                try
                {
                    foreach (IEntity entity in reserved)
                    {
                        // Maps each reserved entity back to its changes by master id.
                        IEntity original = changes.Keys.First(e => e.EntityMasterId == entity.EntityMasterId);
                        List<Result> entityResults;
                        m_provider.UpdateEntity(entity, changes[original], false, "Properties edited", out entityResults);
                        results.AddRange(entityResults);
                    }
                }
                finally
                {
                    // Reservations are released even if an update throws; the exception then
                    // passes on.
                    m_provider.RemoveReservations(reserved);
                }
            }
            catch (FormatException ex)
            {
                CommonMessageBox.Show(ex.Message, Text);
                // The OK button set the dialog's result before this handler ran; None cancels the
                // close so the user can correct the value.
                DialogResult = DialogResult.None;
                return;
            }
            // One line per result: "name - property: message", or "name: message" when there is no
            // property.
            CommonMessageBox.Show(string.Join(Environment.NewLine, results.Select(r => r.EntityName + (r.PropertyName != null ? " - " + r.PropertyName : string.Empty) + ": " + r.Message)), Text);
        }

        /// <summary>A row of the editor, to load its entity's values as the property pane does.</summary>
        private class EntityBoundObject : VerticalGridBoundObject
        {
            public EntityBoundObject(DataGridViewRow row)
                : base(row.Tag)
            {
                Row = row;
            }

            public DataGridViewRow Row { get; private set; }
        }
    }
}
