// Stand-in for the system configuration (Ixvera.IFace.Systemconfig): the input trays and the image bearer from
// printer.json; records the duo-tray flag the module sets per tray MRI.
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Ixvera.IFace.Systemconfig
{
    public enum ModuleType { ImageBearer }

    public interface IModule
    {
        ModuleType GetModuleType();
        int GetMaxX();
        int GetMaxZ();
    }

    public interface IInputTray
    {
        int GetTrayNumber();
        int GetMaxSheets();
        string GetMri();
        string GetName();
    }

    public interface IPrinterConfig
    {
        List<IModule> GetAvailableModules();
        List<IInputTray> GetAvailableInputTrays();
    }

    public interface IEngineConfiguration
    {
        void SetDuotray(string mri, bool value);
    }

    public interface IServerSession
    {
        IPrinterConfig GetPrinterConfiguration();
        IEngineConfiguration UpdateEngineConfiguration();
    }

    public interface ISystemConfig
    {
        IServerSession RegisterClient(string name);
    }

    public static class SystemConfigConnector
    {
        public static SystemConfiguration Current = new(Printer.Initial);

        public static ISystemConfig Connect() => Current;
    }

    public class ImageBearer : IModule
    {
        public int MaxX { get; set; }
        public int MaxZ { get; set; }

        public ModuleType GetModuleType() => ModuleType.ImageBearer;
        public int GetMaxX() => MaxX;
        public int GetMaxZ() => MaxZ;
    }

    public class SystemConfiguration(Printer printer) : ISystemConfig, IServerSession, IPrinterConfig, IEngineConfiguration
    {
        /// <summary>The duo-tray flag of each tray MRI set so far.</summary>
        public readonly Dictionary<string, bool> DuoTrays = [];

        public IServerSession RegisterClient(string name) => this;

        public IPrinterConfig GetPrinterConfiguration() => this;

        public IEngineConfiguration UpdateEngineConfiguration() => this;

        public List<IModule> GetAvailableModules() => printer.ImageBearer == null ? [] : [printer.ImageBearer];

        public List<IInputTray> GetAvailableInputTrays() => printer.Trays.Select(t => (IInputTray)new InputTray(t)).ToList();

        public void SetDuotray(string mri, bool value)
        {
            lock (DuoTrays) DuoTrays[mri] = value;
        }

        private record InputTray(TrayData Tray) : IInputTray
        {
            public int GetTrayNumber() => Tray.Number;
            public int GetMaxSheets() => Tray.Capacity;
            public string GetMri() => Tray.Mri;
            public string GetName() => Tray.Name;
        }
    }
}
