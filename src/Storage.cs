using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Quaronix.Flex
{
  public class Storage
  {
    public static object fileLocker = new object();
    protected const string titleName = "VallaRex/Flex";

    public Storage(StorageDevice device)
    {
      this.Device = device;
    }

    private StorageDevice Device { get; set; }

    public static void ReadUserFile(StorageContainer container, string fileName, Action<Stream> action)
    {
      using (Stream file = container.OpenFile(fileName, FileMode.Open))
      {
        action(file);
      }
    }

    public static void WriteUserFile(StorageContainer container, string fileName, Action<Stream> action)
    {
      using (Stream file = container.CreateFile(fileName))
      {
        action(file);
      }
    }

    /// <summary>
    /// Opens the user's storage container and runs the action on it.
    /// </summary>
    public void ActOnUserContainer(Action<StorageContainer> action)
    {
      // The static lock lets only one container open at a time across all Storage instances.
      lock (fileLocker)
      {
        // The event turns the asynchronous open into a blocking call, so the caller returns only
        // after the action has run and the container is disposed.
        ManualResetEvent containerLocker = new ManualResetEvent(false);

        // Make a callback method that opens the container. "result" just
        // passes the value we started with.
        AsyncCallback callback = result =>
        {
          try
          {
            // This is the part that gets the user's storage container. We'll
            // need to dispose of this later, which is why it's in a using.
            using (StorageContainer container = Device.EndOpenContainer(result))
            {
              action(container);
            }
          }
          finally
          {
            // This lets our program know that we're finished, and we can
            // keep playing now, even when the action threw.
            containerLocker.Set();
          }
        };

        // Do the async call
        Device.BeginOpenContainer(titleName, callback, null);

        // Wait until we've set the locker before moving on.
        containerLocker.WaitOne();
      }
    }
  }
}
