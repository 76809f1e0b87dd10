// Stand-in for the persistence server (Ixvera.IFace.Persisti): a resource tree built from printer.json. Values
// are kept as text; numbers are parsed and "1"/"0" read as booleans. From outside an int attribute changes and
// its subscribers are notified.
using System.Collections.Generic;
using System.Linq;
using Ixvera.ctlrsvc.Persist.Types;
using StandIns;

namespace Ixvera.IFace.Persisti
{
    public class NotifyAttributeData
    {
        public int Id { get; set; }
        public int? IntValue { get; set; }
        public bool HasIntValue => IntValue.HasValue;
    }

    public class AttributeItemByPath
    {
        public string Path { get; set; }
        public string Value { get; set; }
    }

    public interface INotifyAttribute
    {
        void AttributeChanged(NotifyAttributeData data);
    }

    public interface IResource
    {
        IResource GetChildResource(string name);
        List<IResource> GetAllChildResources();
        bool HasAttribute(int id);
        int GetIntAttribute(int id);
        bool GetBooleanAttribute(int id);
        string GetStringAttribute(int id);
        void SetMultipleAttributeByPath(List<AttributeItemByPath> values);
        void SubscribeAttributeChanged(INotifyAttribute notifier);
    }

    public interface IServerSession
    {
        IResource GetResourceByPath(string path, ref bool found);
        void UnregisterClient();
    }

    public interface IPersist
    {
        IServerSession RegisterClient(string name);
    }

    public static class PersistConnector
    {
        public static PersistServer Current = new(Printer.Initial);

        public static IPersist Connect() => Current;
    }

    public class Resource(string name) : IResource
    {
        public readonly string Name = name;
        public readonly Dictionary<int, string> Attributes = [];
        private readonly List<Resource> mChildren = [];
        private readonly List<INotifyAttribute> mSubscribers = [];

        /// <summary>The resource at a path below this one, made where missing when create is set.</summary>
        public Resource Find(string path, bool create = false)
        {
            Resource resource = this;
            foreach (string part in path.Split('/'))
            {
                Resource child = resource?.mChildren.Find(c => c.Name == part);
                if (child == null && create) resource.mChildren.Add(child = new Resource(part));
                resource = child;
            }
            return resource;
        }

        public IResource GetChildResource(string name) => Find(name);

        public List<IResource> GetAllChildResources() => mChildren.ToList<IResource>();

        public bool HasAttribute(int id) => Attributes.ContainsKey(id);

        public int GetIntAttribute(int id) => int.Parse(Attributes[id]);

        public bool GetBooleanAttribute(int id) => Attributes[id] == "1";

        public string GetStringAttribute(int id) => Attributes[id];

        public void SetMultipleAttributeByPath(List<AttributeItemByPath> values)
        {
            foreach (AttributeItemByPath item in values)
            {
                int slash = item.Path.LastIndexOf('/');
                Resource resource = slash < 0 ? this : Find(item.Path[..slash]);
                resource.Attributes[int.Parse(item.Path[(slash + 1)..])] = item.Value;
            }
        }

        public void SubscribeAttributeChanged(INotifyAttribute notifier) => mSubscribers.Add(notifier);

        /// <summary>Changes an int attribute and notifies the subscribers.</summary>
        public void SetIntAttribute(int id, int value)
        {
            Attributes[id] = value.ToString();
            mSubscribers.ForEach(s => s.AttributeChanged(new NotifyAttributeData { Id = id, IntValue = value }));
        }
    }

    public class PersistServer : IPersist, IServerSession
    {
        public readonly Resource Root = new("");

        public PersistServer(Printer printer)
        {
            foreach (TrayData tray in printer.Trays)
            {
                Resource resource = Root.Find(PersistPaths.RES_PRINT_ENGINE_RES_LIST_INPUTS + "/tray" + tray.Number, true);
                SheetData sheet = tray.Sheet;
                Set(resource, RemInputLib.ATTR_TRAY_ID, tray.Number);
                Set(resource, RemTrayLib.ATTR_SHEET_DEFINED, sheet.Defined ? 1 : 0);
                Set(resource, RemInputLib.ATTR_FEED_DIRECTION, (int)sheet.FeedEdge);
                for (int i = 0; i < 4; i++) Set(resource, 374 + i, tray.Sliders[i]);

                resource = resource.Find(RemTrayLib.RES_SHEET, true);
                Set(resource, RemInputLib.ATTR_MEDIA_TYPE_ID, (int)sheet.MediaType);
                Set(resource, RemTrayLib.ATTR_SHEET_NAME, sheet.Name);
                Set(resource, RemInputLib.ATTR_MEDIA_DESCRIPTION, sheet.Description);
                Set(resource, RemInputLib.ATTR_MEDIA_COLOR, sheet.Color);
                Set(resource, RemInputLib.ATTR_WIDTH, sheet.Width);
                Set(resource, RemInputLib.ATTR_LENGTH, sheet.Length);
                Set(resource, RemInputLib.ATTR_WEIGHT, sheet.Weight);
                Set(resource, RemInputLib.ATTR_CYCLELENGTH, sheet.CycleLength);
                Set(resource, RemInputLib.ATTR_PUNCHCOUNT, sheet.PunchCount);
                Set(resource, RemInputLib.ATTR_ORIENTED, sheet.Oriented ? 1 : 0);
            }
            Set(Root.Find(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERT_NFD_TESTCHARTS_AFTER_X_PRINTS_RES_LIST_VALUES_RES_VALUE, true),
                RemAttributesLib.AI_INT_VALUE, printer.TestChartsAfterXPrints);
            Set(Root.Find(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_EMBEDDEDCONTROL_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERTION_OF_MICRTESTCHARTS_ENABLED_RES_LIST_VALUES_RES_VALUE, true),
                RemAttributesLib.AI_INT_VALUE, printer.MicrTestChartsEnabled);
        }

        public IServerSession RegisterClient(string name) => this;

        public void UnregisterClient()
        {
        }

        public IResource GetResourceByPath(string path, ref bool found)
        {
            Resource resource = Root.Find(path);
            found = resource != null;
            return resource;
        }

        private static void Set(Resource resource, int id, object value) => resource.Attributes[id] = value.ToString();
    }
}
