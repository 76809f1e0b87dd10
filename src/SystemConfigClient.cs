/*
 * Connects to the system configuration service at construction, reads the largest size the image
 * bearer module can detect, and rebuilds the shared Convert maps between tray MRIs, tray numbers
 * and tray names from the printer's input trays. The size limits stay at int.MaxValue when no
 * image bearer module is found; TrayInfo.UpdateAssignedState treats media larger than them as
 * fitting.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Systemconfig;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	public class SystemConfigClient
	{
		private ISystemConfig mServer;
		private IServerSession mSession;
		private IPrinterConfig mPrinter;
		public int MaxDetectableXSize = int.MaxValue;
		public int MaxDetectableZSize = int.MaxValue;

		public SystemConfigClient()
		{
			mServer = IpcFacade.Instance.ConnectSystemConfig();
			mSession = mServer.RegisterClient("MediaLibrary");
			mPrinter = mSession.GetPrinterConfiguration();

			foreach (IModule module in mPrinter.GetAvailableModules())
			{
				if (module.GetModuleType() == ModuleType.ImageBearer)
				{
					MaxDetectableXSize = module.GetMaxX();
					MaxDetectableZSize = module.GetMaxZ();
					break;
				}
			}

			Dus.Trace2("Max detectable size (x=" + MaxDetectableXSize + ", z=" + MaxDetectableZSize + ")");

			Convert.MapMriToTrayId.Clear();
			Convert.MapTrayIdToMri.Clear();
			Convert.MapNameToTrayId.Clear();
			foreach (IInputTray tray in mPrinter.GetAvailableInputTrays())
			{
				// The "/rollfeeder/tray" part is shortened to "/rollfeeder", so roll feeder trays
				// are keyed by the shorter MRI in all three maps.
				string mri = tray.GetMri().Replace("/rollfeeder/tray", "/rollfeeder");
				Dus.Trace2(mri);
				Convert.MapMriToTrayId.Add(mri, tray.GetTrayNumber());
				Convert.MapTrayIdToMri.Add(tray.GetTrayNumber(), mri);
				Convert.MapNameToTrayId.Add(tray.GetName(), tray.GetTrayNumber());
			}
		}

		internal void SetDuoTray(string mri, bool value)
		{
			mSession.UpdateEngineConfiguration().SetDuotray(mri, value);
		}

		public void Disconnect()
		{
			// Only drops the references; no call is made to the server.
			mPrinter = null;
			mSession = null;
			mServer = null;
		}
	}
}
