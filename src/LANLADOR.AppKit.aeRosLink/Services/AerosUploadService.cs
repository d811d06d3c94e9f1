using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.aeRosLink.Exceptions;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using CommonServiceLocator;

namespace LANLADOR.AppKit.aeRosLink.Services
{
	public class AerosUploadService
	{
		readonly private IAerosLinkAccountService AerosLinkAccountService;
		readonly private IAppSettings AppSettings;
		readonly private IAFLWebDavClient Client;
		readonly private ILogger Logger;
		readonly private GalaSoft.MvvmLight.Messaging.IMessenger Messenger;

		public AerosUploadService()
		{
			Logger = ServiceLocator.Current.GetInstance<ILogger>();
			AppSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
			Messenger = ServiceLocator.Current.GetInstance<GalaSoft.MvvmLight.Messaging.IMessenger>();

			AerosLinkAccountService = ServiceLocator.Current.GetInstance<IAerosLinkAccountService>();
			Client = ServiceLocator.Current.GetInstance<IAFLWebDavClient>();

			Initialize();
		}

		public void Initialize()
		{
			Messenger.Register<AerosLinkAuthTokenUpdate>(this, msg => {
				Logger.Information($"AerosLinkAuthTokenUpdate message received for [{msg.UserName}], updating...");
				UpdateClientAuth(msg.Token);
			});

			if (AerosLinkAccountService.IsSignedIn)
				UpdateClientAuth(AerosLinkAccountService.Account.Token);
		}

        public async Task<bool> SendFileToAeros(string FileName, string RemoteFilePath)
        {
            var TransferID = Guid.NewGuid().ToString();

			bool Valid = await AerosLinkAccountService.IsAuthTokenValid(true);

			if (!File.Exists(FileName))
			{
				Logger.Information("The file your requesting to be synced doesnt exist ?");
				throw new FileNotFoundException();
			}

			if (!Valid)
			{
				Logger.Information("No Valid Auth Token... unabel to upload files");
				throw new InvalidOrMissingAuthToken{CurrentAuthToken = AerosLinkAccountService.Account?.Token};
			}

			Client.ClearCache();

			Messenger.Send(new SyncInProcessMessage { InProcess = true, LeftToTransfer = 1, ID = TransferID});

			var orgId = AerosLinkAccountService.Organization.Id;

			// Org Id is now at the root, but we can't put files in the root. We need to create a new folder in the root.
			// To avoid conflicts, just call the folder <id>. Unfortunately, the ID is not part of the project/route/file
			// path interface, so we need to kludge and create a folder in the root of the drive and drop things there.
			var RemoteDirectory = $"{orgId}";

			List<string> DirectoriesNeeded = new List<string>(RemoteFilePath.Split('/'));
			DirectoriesNeeded.RemoveAt(DirectoriesNeeded.Count - 1); // Last item is the file, skip it.

			try
			{
				await Client.CreateFolder(RemoteDirectory);

				for (var x = 0; x < DirectoriesNeeded.Count; x++)
				{
					RemoteDirectory = RemoteDirectory + "/" + DirectoriesNeeded[x];
					await Client.CreateFolder(RemoteDirectory);
				}
            }
            catch (Exception ex)
			{
				Logger.Exception($"Exception raised creating a part of WebDav folder: {RemoteDirectory}", ex);
				Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
				throw;
			}

			RemoteFilePath = RemoteDirectory + "/" + Path.GetFileName(FileName);

			Logger.Debug($"About to sync file: {FileName} to server path: {RemoteFilePath}");

			try
			{
				WebDavResult pushResult = await Client.PutFile(RemoteFilePath, FileName);

				if (pushResult.IsSuccessful)
				{
					Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = true});
					return true; 
				}

				Logger.Information($"Failed to sync file: {FileName}, pushResult: {pushResult}");

			}
			catch (Exception ex)
			{
				Logger.Exception($"Exception raised syncing (WebDAV) individual file {FileName} up to {RemoteFilePath}", ex);
				Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
				throw;
			}

			// We haven't returned successful, assume failed.
			Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
			return false;
		}

        public async Task<bool> SendFileToAeros(string FileName, string JobName, string Route)
		{
			var TransferID = Guid.NewGuid().ToString();

			bool Valid = await AerosLinkAccountService.IsAuthTokenValid(true);

			if (!File.Exists(FileName))
			{
				Logger.Information("The file your requesting to be synced doesnt exist ?");
				throw new FileNotFoundException();
			}

			if (!Valid)
			{
				Logger.Information("No Valid Auth Token... unabel to upload files");
				throw new InvalidOrMissingAuthToken{CurrentAuthToken = AerosLinkAccountService.Account?.Token};
			}

			Client.ClearCache();

			Messenger.Send(new SyncInProcessMessage { InProcess = true, LeftToTransfer = 1, ID = TransferID});

			var orgId = AerosLinkAccountService.Organization.Id;

			// Org Id is now at the root, but we can't put files in the root. We need to create a new folder in the root.
			// To avoid conflicts, just call the folder <id>. Unfortunately, the ID is not part of the project/route/file
			// path interface, so we need to kludge and create a folder in the root of the drive and drop things there.
			var RemoteDirectory = $"{orgId}";

			try
			{
				await Client.CreateFolder(RemoteDirectory);

				RemoteDirectory = RemoteDirectory + "/" + JobName;
				await Client.CreateFolder(RemoteDirectory);

				RemoteDirectory = RemoteDirectory + "/" + Route;
				await Client.CreateFolder(RemoteDirectory);
			}
			catch (Exception ex)
			{
				Logger.Exception($"Exception raised creating a part of WebDav folder: {RemoteDirectory}", ex);
				Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
				throw;
			}

			var RemoteFilePath = RemoteDirectory + "/" + Path.GetFileName(FileName);

			Logger.Debug($"About to sync file: {FileName} to server path: {RemoteFilePath}");

			try
			{
				WebDavResult pushResult = await Client.PutFile(RemoteFilePath, FileName);

				if (pushResult.IsSuccessful)
				{
					Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = true});
					return true; 
				}

				Logger.Information($"Failed to sync file: {FileName}, pushResult: {pushResult}");

			}
			catch (Exception ex)
			{
				Logger.Exception($"Exception raised syncing (WebDAV) individual file {FileName} up to {RemoteFilePath}", ex);
				Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
				throw;
			}

			// We haven't returned successful, assume failed.
			Messenger.Send(new SyncInProcessMessage { InProcess = false, LeftToTransfer = 1, ID = TransferID, Succeeded = false});
			return false;
		}

		public void UpdateClientAuth(String AuthToken)
		{
			Logger.Information("Updating WebDAV Auth token...");
			Client.Init(AppSettings.AerosLinkDriveBaseUrl, AuthToken);
		}
	}
}
