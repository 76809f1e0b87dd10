/*
 * Serves the tray plugin interface. Register hands this object to IpcFacade as the plugin, and
 * each request method only schedules its work on State's active object. Media requests become
 * sequences of tasks added to State.InnerData.Tasks. Assign and unassign requests are silently
 * skipped while State.get.SynchronizeMediaCount is nonzero, and hold requests fail through their
 * notification instead. Tray commands go straight to the EII client, and locks are recorded in
 * State.
 */
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Dmmitray;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
  public class TrayServer : ITrayServer, IServer
  {
    public void Register()
    {
      IpcFacade.Instance.Register_DmmiPlugin(this);
    }
    public void Unregister()
    {
      IpcFacade.Instance.Unregister_DmmiPlugin();
    }
    //--------------------------------------------------------------------------------------------------

    public void Subscribe(string clientName, ITrayClient client)
    {
      State.get.Activeobject.Schedule(() =>
      {
        // clientName is not used; only the client object is kept.
        State.InnerData.clients.Add(client);
      });
    }

    public void SubscribeQaMediaInfo(string clientName, IQaMediaInfoClient client)
    {
      State.get.Activeobject.Schedule(() =>
      {
        State.InnerData.qaclients.Add(client);
      });
    }

    public void AssignMediaToTray(int trayId, MediaInfo media, FeedDirection direction)
    {
      State.get.Activeobject.Schedule(() =>
      {
        if (State.get.SynchronizeMediaCount == 0)
        {
          // Registration, assignment and cleanup are queued in this order; when the request is
          // skipped, nothing is sent back to the caller.
          State.InnerData.Tasks.Add(new RegisterMediaTask(media, direction));
          State.InnerData.Tasks.Add(new AssignMediaTask(trayId, media, direction));
          State.InnerData.Tasks.Add(new CleanupTask());
        }
      });
    }

    public void EnableSeparation(int trayId)
    {
      State.get.Activeobject.Schedule(() =>
      {
        State.get.EiiClient.SetRequestedSeparationEnabled(trayId);
      });
    }

    public void HoldMedia(MediaInfo media, FeedDirection direction, IMediaHoldNotification notification)
    {
      State.get.Activeobject.Schedule(() =>
      {
        if (State.get.SynchronizeMediaCount == 0)
        {
          State.InnerData.Tasks.Add(new RegisterMediaTask(media, direction));
          State.InnerData.Tasks.Add(new HoldMediaTask(media, direction, notification));
        }
        else
        {
          Dus.Trace2("ABORT - Flushing media information.");
          // The caller is told at once, from the scheduled action, because no hold task is queued
          // for this request.
          notification.FailedToHoldMedia();
        }
      });
    }

    public void LockTraysWithMedia(MediaInfo media, FeedDirection direction, IMediaLockNotification notification)
    {
      State.get.Activeobject.Schedule(() =>
      {
        State.get.addMediaLock(media, direction);
        // Confirmation is sent as soon as the lock is recorded; no task is involved.
        notification.TraysWithMediaLocked(media, direction);
        notification = null;
      });
    }

    public void OpenTray(int trayId)
    {
      State.get.Activeobject.Schedule(() =>
      {
        State.get.EiiClient.OpenTray(trayId);
      });
    }

    public void ReleaseMedia(MediaInfo media, FeedDirection direction)
    {
      State.get.Activeobject.Schedule(() =>
      {
        // Release is queued even during a synchronization, unlike assign, hold and unassign.
        State.InnerData.Tasks.Add(new ReleaseMediaTask(media, direction));
        State.InnerData.Tasks.Add(new CleanupTask());
      });
    }

    public void UnassignMediaToTray(int trayId)
    {
      State.get.Activeobject.Schedule(() =>
      {
        if (State.get.SynchronizeMediaCount == 0)
        {
          State.InnerData.Tasks.Add(new UnassignMediaTask(trayId));
          State.InnerData.Tasks.Add(new CleanupTask());
        }
      });
    }

    public void UnlockTraysWithMedia(MediaInfo media, FeedDirection direction)
    {
      State.get.Activeobject.Schedule(() =>
      {
        State.get.removeMediaLock(media, direction);
      });
    }

    public ITrayServer Get()
    {
      Dus.Trace2();
      return this;
    }
  }
} //endNamespace
