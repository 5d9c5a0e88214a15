// Stand-in for SharePoint's event receivers: definitions are kept with their list or web in the farm
// file; item events call the registered classes, loaded by assembly and class name. A class that
// can't be loaded is logged to the ULS log and skipped, as SharePoint does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Server.Diagnostics;

namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        /// <summary>
        /// Only the item and web events are declared; SharePoint's enum has many more members, such
        /// as the list and check-in events.
        /// </summary>
        InvalidReceiver = -1, ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003,
        WebDeleting = 201, WebMoving = 202, WebDeleted = 10201, WebMoved = 10202
    }

    public partial class SPEventReceiverDefinition
    {
        internal readonly XElement E;
        internal SPEventReceiverDefinition(XElement e) { E = e; }
        public Guid Id { get { return FarmStore.Id(E); } }
        public string Name { get { return FarmStore.Attr(E, "Name"); } set { E.SetAttributeValue("Name", value); } }
        public string Assembly { get { return FarmStore.Attr(E, "Assembly"); } set { E.SetAttributeValue("Assembly", value); } }
        public string Class { get { return FarmStore.Attr(E, "Class"); } set { E.SetAttributeValue("Class", value); } }
        public int SequenceNumber { get { return int.Parse(FarmStore.Attr(E, "SequenceNumber") ?? "10000"); } set { E.SetAttributeValue("SequenceNumber", value); } }
        public SPEventReceiverType Type
        {
            get { return (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), FarmStore.Attr(E, "Type") ?? "InvalidReceiver"); }
            set { E.SetAttributeValue("Type", value); }
        }
        public void Update() { FarmStore.Save(); }
        public void Delete() { E.Remove(); FarmStore.Save(); }
    }

    public partial class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly XElement owner;
        internal SPEventReceiverDefinitionCollection(XElement owner) { this.owner = FarmStore.Child(owner, "EventReceivers"); }

        private IEnumerable<XElement> All { get { return owner.Elements("Receiver"); } }
        public int Count { get { return All.Count(); } }
        public SPEventReceiverDefinition this[int index] { get { return new SPEventReceiverDefinition(All.ElementAt(index)); } }
        public SPEventReceiverDefinition this[Guid id] { get { return new SPEventReceiverDefinition(All.First(r => FarmStore.Id(r) == id)); } }

        /// <summary>A new definition; its members are set and it is kept at Update.</summary>
        public SPEventReceiverDefinition Add()
        {
            XElement e = new XElement("Receiver", new XAttribute("ID", Guid.NewGuid()));
            owner.Add(e);
            return new SPEventReceiverDefinition(e);
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            SPEventReceiverDefinition definition = Add();
            definition.Type = receiverType;
            definition.Assembly = assembly;
            definition.Class = className;
            definition.Update();
        }

        internal IEnumerable<SPEventReceiverDefinition> OfType(SPEventReceiverType type)
        {
            return this.Where(d => d.Type == type).OrderBy(d => d.SequenceNumber).ToList();
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return All.Select(e => new SPEventReceiverDefinition(e)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPEventReceiverStatus { Continue, CancelNoError, CancelWithError }

    public partial class SPItemEventProperties
    {
        /// <summary>
        /// SharePoint's BeforeProperties and AfterProperties are absent; only the event type and
        /// the item are carried.
        /// </summary>
        internal SPItemEventProperties(SPEventReceiverType type, SPListItem item) { EventType = type; ListItem = item; }
        public SPEventReceiverType EventType { get; private set; }
        public SPListItem ListItem { get; private set; }
        public SPList List { get { return ListItem.ParentList; } }
        public Guid ListId { get { return List.ID; } }
        public int ListItemId { get { return ListItem.ID; } }
        public string ListTitle { get { return List.Title; } }
        public SPWeb Web { get { return List.ParentWeb; } }
        public Guid SiteId { get { return Web.Site.ID; } }
        public string WebUrl { get { return Web.Url; } }
        public string RelativeWebUrl { get { return Web.ServerRelativeUrl; } }
        /// <summary>
        /// Gives the list's own web object, unlike SharePoint, where OpenWeb opens a new SPWeb that
        /// the caller disposes.
        /// </summary>
        public SPWeb OpenWeb() { return Web; }
        public bool Cancel { get; set; }
        public string ErrorMessage { get; set; }
        public SPEventReceiverStatus Status { get; set; }
    }

    public abstract partial class SPEventReceiverBase
    {
        protected void DisableEventFiring() { Events.Enabled = false; }
        protected void EnableEventFiring() { Events.Enabled = true; }
        public bool EventFiringEnabled { get { return Events.Enabled; } set { Events.Enabled = value; } }
    }

    public partial class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
    }

    public partial class SPWebEventProperties
    {
        internal SPWebEventProperties(SPEventReceiverType type, SPWeb web, string oldUrl) { EventType = type; Web = web; ServerRelativeUrl = oldUrl; }
        public SPEventReceiverType EventType { get; private set; }
        public SPWeb Web { get; private set; }
        public Guid WebId { get { return Web.ID; } }
        public Guid SiteId { get { return Web.Site.ID; } }
        /// <summary>The web's URL before the move; NewServerRelativeUrl is the one after.</summary>
        public string ServerRelativeUrl { get; private set; }
        public string NewServerRelativeUrl { get { return Web.ServerRelativeUrl; } }
        public bool Cancel { get; set; }
    }

    public partial class SPWebEventReceiver : SPEventReceiverBase
    {
        public virtual void WebDeleting(SPWebEventProperties properties) { }
        public virtual void WebMoving(SPWebEventProperties properties) { }
        public virtual void WebDeleted(SPWebEventProperties properties) { }
        public virtual void WebMoved(SPWebEventProperties properties) { }
    }

    internal static partial class Events
    {
        /// <summary>Calls each receiver of the web registered for this web event.</summary>
        public static void Fire(SPWeb web, SPEventReceiverType type, string oldUrl)
        {
            if (!Enabled) return;
            foreach (SPEventReceiverDefinition definition in web.EventReceivers.OfType(type))
            {
                SPWebEventReceiver receiver;
                try { receiver = (SPWebEventReceiver)FarmStore.Create(definition.Assembly, definition.Class); }
                catch (Exception e) { PortalLog.LogString("Event receiver {0} ({1}) skipped: {2}", definition.Class, definition.Assembly, e.Message); continue; }
                // The properties are dropped after the call, so setting Cancel never stops the
                // move or delete here, unlike SharePoint, where cancelling in a WebMoving or
                // WebDeleting receiver stops it.
                typeof(SPWebEventReceiver).GetMethod(type.ToString()).Invoke(receiver, new object[] { new SPWebEventProperties(type, web, oldUrl) });
            }
        }
    }

    internal static partial class Events
    {
        [ThreadStatic] private static bool disabled;
        public static bool Enabled { get { return !disabled; } set { disabled = !value; } }

        /// <summary>Calls each receiver of the list registered for this item event.</summary>
        public static void Fire(SPListItem item, SPEventReceiverType type)
        {
            if (!Enabled) return;
            foreach (SPEventReceiverDefinition definition in item.ParentList.EventReceivers.OfType(type))
            {
                SPItemEventReceiver receiver;
                try { receiver = (SPItemEventReceiver)FarmStore.Create(definition.Assembly, definition.Class); }
                catch (Exception e) { PortalLog.LogString("Event receiver {0} ({1}) skipped: {2}", definition.Class, definition.Assembly, e.Message); continue; }
                SPItemEventProperties properties = new SPItemEventProperties(type, item);
                // Runs synchronously for every event type and never reads back Cancel, Status or
                // ErrorMessage, unlike SharePoint, where an -ing receiver that cancels stops the
                // change and the -ed events run asynchronously by default.
                typeof(SPItemEventReceiver).GetMethod(type.ToString()).Invoke(receiver, new object[] { properties });
            }
        }
    }
}
