/*
 * Sends every tray's LED states to the engine unconditionally (initial is true), then signals the
 * waiting client before finishing.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Eii;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class EngineConfigurationTask : ATask
	{
		public EngineConfigurationTask(IClientDoneNotification onDone)
		{
			mOnDone = onDone;
		}

		internal override void Execute()
		{
			foreach(var tray in State.InnerData.trayInfoData)
			{
				tray.Value.UpdateEngineLeds(true);
			}

			mOnDone.SignalDone();
			this.Done();
		}

		private IClientDoneNotification mOnDone;
	}
}
