/*
 * Connects to the main-node media catalog over IPC and turns its asynchronous request/reply
 * protocol into one-shot callbacks. The constructor obtains the chain of server objects, Start and
 * Stop bind and unbind it at "MainNode", and the server reports connection changes through BoundTo
 * and UnboundFrom and replies through the *Ready methods. Each Send_ method stores its callback in
 * a per-kind field before it issues the request. The matching Ready method later takes that
 * callback out, clears the field and invokes it inside work handed to
 * State.get.Activeobject.Schedule. Only one request of each kind may be outstanding at a time.
 */
using System;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	/// <summary>
	/// Implements the client side of the media catalog protocol so the server can call back into
	/// this instance.
	/// </summary>
	public class CeiAdapterClient : Ixvera.IFace.Ceiadapterimainnode.IIMediaCatalogClient, IDisposable
	{
		private const string sController = "Controller";
		private const string sMainNode = "MainNode";

		/// <summary>
		/// Obtained in order in the constructor, each from the previous one. All three are null
		/// after Dispose, so Start, Stop and the Send_ methods must not run after it.
		/// </summary>
		private Ixvera.IFace.Ceiadapterimainnode.ICeiadapterimainnode mServer;
		private Ixvera.IFace.Ceiadapterimainnode.ICeiadapterimainnodeProtocols mProtocolsServer;
		private Ixvera.IFace.Ceiadapterimainnode.IIMediaCatalogServer mMediaCatalogServer;

		#region Callback definitions
		/// <summary>
		/// Signature for replies that carry no data, such as the flush reply; the generic form
		/// receives the reply payload.
		/// </summary>
		public delegate void Callback();
		public delegate void Callback<T>(T t);
		#endregion

		public CeiAdapterClient()
		{
			mServer = IpcFacade.Instance.ConnectCeiadapterimainnode();
			mProtocolsServer = mServer.GetProtocolsServer(sController);
			// Passes this instance so the server can deliver BoundTo, UnboundFrom and the *Ready
			// replies to it.
			mMediaCatalogServer = mProtocolsServer.GetIMediaCatalogServer(this);
		}

		public void Dispose()
		{
			mMediaCatalogServer = null;
			mProtocolsServer = null;
			mServer = null;
		}

		public void Start()
		{
			mMediaCatalogServer.BindTo(sMainNode);
		}

		public void Stop()
		{
			mMediaCatalogServer.UnbindFrom(sMainNode);
		}

		public void BoundTo(string peer)
		{
			Dus.Dus.Trace2("Connection established");
			// The state change is not made on the calling path; the scheduled work marks the
			// engine connected and requests a media synchronization, so each (re)connection
			// resyncs media.
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Trace2("Requesting media synchronization due to esw power cycle.");
				State.get.ConnectedToEngine = true;
				State.get.RequestMediaSynchronization();
			});
		}

		public void UnboundFrom(string peer)
		{
			Dus.Dus.Trace2("Connection lost");
			State.get.Activeobject.Schedule(()
				=>
			{
				// Dropping pending callbacks lets the next Send_ of each kind pass its "Callback
				// already present" assert. A late reply for a dropped request would instead meet
				// the "Missing callback" assert.
				onRegisterMediaRequestReadyCallback = null;
				onUnregisterMediaRequestReadyCallback = null;
				onFlushMediaInfoRequestReadyCallback = null;
				onAssignMediaRequestReadyCallback = null;
				onUnassignMediaRequestReadyCallback = null;

				State.get.ConnectedToEngine = false;

				State.InnerData.Tasks.Clear();

				// Clear media state. Is not up to date anymore.
				State.InnerData.registeredMedia.Clear();
				State.InnerData.heldMedia.Clear();

				// If synchronization was ongoing, the MediaSynchronizationDoneTask has been cleared.
				// Re-add it to indicate synchronization ready to the GUI. (Re)Connection synchronization
				// will be not assigned until connection established.
				if (State.get.SynchronizeMediaCount > 0)
				{
					State.InnerData.Tasks.Add(new MediaSynchronizationDoneTask());
				}
			});
		}

		#region Internal send methods

		internal void Send_RegisterMediaRequest(Ixvera.IFace.Ceiadapterimainnode.MediaRegistration registration, Callback<Ixvera.IFace.Ceiadapterimainnode.MediaId> callback)
		{
			// One register request may be in flight at a time: the field is set here and cleared
			// by RegisterMediaRequestReady or by UnboundFrom. The other Send_ methods follow the
			// same rule for their own kind.
			Dus.Dus.Assert(onRegisterMediaRequestReadyCallback == null, "Callback already present");

			onRegisterMediaRequestReadyCallback = callback;
			mMediaCatalogServer.RegisterMediaRequest(registration);
		}

		internal void Send_UnregisterMediaRequest(Ixvera.IFace.Ceiadapterimainnode.MediaId id, Callback<Ixvera.IFace.Ceiadapterimainnode.MediaId> callback)
		{
			Dus.Dus.Assert(onUnregisterMediaRequestReadyCallback == null, "Callback already present");

			onUnregisterMediaRequestReadyCallback = callback;
			mMediaCatalogServer.UnregisterMediaRequest(id);
		}

		internal void Send_FlushMediaInfoRequest(Callback callback)
		{
			Dus.Dus.Assert(onFlushMediaInfoRequestReadyCallback == null, "Callback already present");

			onFlushMediaInfoRequestReadyCallback = callback;
			mMediaCatalogServer.FlushMediaInfoRequest();
		}

		internal void Send_AssignMediaRequest(Ixvera.IFace.Ceiadapterimainnode.MediaAssignment assignment, Callback<Ixvera.IFace.Ceiadapterimainnode.TrayId> callback)
		{
			Dus.Dus.Assert(onAssignMediaRequestReadyCallback == null, "Callback already present");

			onAssignMediaRequestReadyCallback = callback;
			mMediaCatalogServer.AssignMediaRequest(assignment);
		}

		internal void Send_UnassignMediaRequest(Ixvera.IFace.Ceiadapterimainnode.TrayId id, Callback<Ixvera.IFace.Ceiadapterimainnode.TrayId> callback)
		{
			Dus.Dus.Assert(onUnassignMediaRequestReadyCallback == null, "Callback already present");

			onUnassignMediaRequestReadyCallback = callback;
			mMediaCatalogServer.UnassignMediaRequest(id);
		}
		#endregion

		#region Service API requests waiting for answers
		private Callback<Ixvera.IFace.Ceiadapterimainnode.MediaId> onRegisterMediaRequestReadyCallback;
		private Callback<Ixvera.IFace.Ceiadapterimainnode.MediaId> onUnregisterMediaRequestReadyCallback;
		private Callback onFlushMediaInfoRequestReadyCallback;
		private Callback<Ixvera.IFace.Ceiadapterimainnode.TrayId> onAssignMediaRequestReadyCallback;
		private Callback<Ixvera.IFace.Ceiadapterimainnode.TrayId> onUnassignMediaRequestReadyCallback;

		public void RegisterMediaRequestReady(Ixvera.IFace.Ceiadapterimainnode.MediaId id)
		{
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Trace2(id.ToString());

				Dus.Dus.Assert(onRegisterMediaRequestReadyCallback != null, "Missing callback");

				// Copying and clearing the field before invoking lets the callback itself issue
				// another register request without tripping the assert in
				// Send_RegisterMediaRequest.
				var callback = onRegisterMediaRequestReadyCallback;

				onRegisterMediaRequestReadyCallback = null;

				callback(id);
			});
		}

		public void UnregisterMediaRequestReady(Ixvera.IFace.Ceiadapterimainnode.MediaId dataToSend)
		{
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Trace2(dataToSend.ToString());

				Dus.Dus.Assert(onUnregisterMediaRequestReadyCallback != null, "Missing callback");

				var callback = onUnregisterMediaRequestReadyCallback;

				onUnregisterMediaRequestReadyCallback = null;

				callback(dataToSend);
			});
		}

		public void FlushMediaInfoRequestReady()
		{
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Assert(onFlushMediaInfoRequestReadyCallback != null, "Missing callback");

				var callback = onFlushMediaInfoRequestReadyCallback;

				onFlushMediaInfoRequestReadyCallback = null;

				callback();
			});
		}

		public void AssignMediaRequestReady(Ixvera.IFace.Ceiadapterimainnode.TrayId dataToSend)
		{
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Trace2(dataToSend.ToString());

				Dus.Dus.Assert(onAssignMediaRequestReadyCallback != null, "Missing callback");

				var callback = onAssignMediaRequestReadyCallback;

				onAssignMediaRequestReadyCallback = null;

				callback(dataToSend);
			});
		}

		public void UnassignMediaRequestReady(Ixvera.IFace.Ceiadapterimainnode.TrayId dataToSend)
		{
			State.get.Activeobject.Schedule(()
				=>
			{
				Dus.Dus.Trace2(dataToSend.ToString());

				Dus.Dus.Assert(onUnassignMediaRequestReadyCallback != null, "Missing callback");

				var callback = onUnassignMediaRequestReadyCallback;

				onUnassignMediaRequestReadyCallback = null;

				callback(dataToSend);
			});
		}
		#endregion
	}
}
