/*
 * Wraps the Android Bluetooth adapter behind the app's classic Bluetooth abstraction: it requests
 * permissions, discovers, pairs and unpairs devices, and accepts incoming RFCOMM connections. Once
 * RegisterReceiver has been called, OnReceive turns system intents into this class's events and
 * into messenger messages. It also caches each found device by name in DiscoveredDevices, which
 * DiscoverDevices clears and which CreateBluetoothClient and StartPairingWithDevice read. Every
 * adapter access goes through GetBtAdapter, which shows the enable-Bluetooth prompt once and shows
 * it again only after an Off state change clears the flag. The constructor starts a background
 * loop that waits for permissions, then repeatedly listens, accepts one socket and publishes it as
 * a BluetoothDeviceConnected message wrapping a BluetoothStream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.BTClassic.Android;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.BTClassic.Messages;
using GalaSoft.MvvmLight.Messaging;
using Java.Util;
using Xamarin.Essentials;
using AndroidBluetoothDevice = Android.Bluetooth.BluetoothDevice;
using BluetoothDevice = LANLADOR.AppKit.BTClassic.Abstracts.BluetoothDevice;

namespace LANLADOR.ConduitApp.Droid.Services.BluetoothClassic
{
	public class BluetoothDeviceService : BroadcastReceiver, LANLADOR.AppKit.BTClassic.Abstracts.IBluetoothDeviceService
	{
		/// <summary>
		/// Request code passed with the enable-Bluetooth intent in GetBtAdapter, so the activity
		/// can tell that result apart.
		/// </summary>
		public const int ENABLE_BT_REQUEST_CODE = 2;
		/// <summary>
		/// Request code passed with the discoverable intent in MakeDeviceDiscoverable.
		/// </summary>
		public const int DISCOVERABLE_BT_REQUEST_CODE = 4;
		/// <summary>
		/// Sent as ExtraDiscoverableDuration, which Android reads as a number of seconds.
		/// </summary>
		public const int DISCOVERABLE_DURATION = 120;

		/// <summary>
		/// Translates Android Bond values into the abstraction's BluetoothBondState for
		/// DeviceBondStateChanged; a Bond value outside these three keys makes the indexer throw
		/// KeyNotFoundException inside OnReceive.
		/// </summary>
		private readonly Dictionary<Bond, BluetoothBondState> BondStateMap =
			new Dictionary<Bond, BluetoothBondState>
			{         
				{Bond.None, BluetoothBondState.BondNone},
				{Bond.Bonding, BluetoothBondState.BondBonding},
				{Bond.Bonded, BluetoothBondState.BondBonded}
			};

		private readonly string serviceName = "JASPER";
		/// <summary>
		/// Registered together with serviceName by ListenUsingRfcommWithServiceRecord in
		/// StartListening; a remote client must connect with this same UUID to reach the accept
		/// loop.
		/// </summary>
		private readonly Java.Util.UUID uuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

		/// <summary>
		/// Keyed by display name, which is the device name or "unnamed-" plus the address. A later
		/// device with the same name replaces the earlier entry. OnReceive writes it, while
		/// CreateBluetoothClient and StartPairingWithDevice read it from other threads.
		/// </summary>
		private readonly ConcurrentDictionary<string, DiscoveredDevice> DiscoveredDevices;

		private readonly ILogger Logger;
		private readonly IMessenger Messenger;

		/// <summary>
		/// Set when GetBtAdapter launches the enable prompt, so repeated calls while Bluetooth is
		/// off do not stack prompts; only an Off adapter state in OnReceive clears it.
		/// </summary>
		private bool _enableBluetoothPopupShown = false;

		public event EventHandler BluetoothDisabled;
		public event EventHandler BluetoothEnabled;
		/// <summary>
		/// Raised as (device, false) for each found or renamed device and as (null, true) when
		/// discovery finishes.
		/// </summary>
		public event EventHandler<Tuple<BluetoothDevice, bool>> DeviceDiscovered;
		/// <summary>
		/// The tuple carries the device, then the new bond state, then the previous one.
		/// </summary>
		public event EventHandler<Tuple<BluetoothDevice, BluetoothBondState, BluetoothBondState>> DeviceBondStateChanged;

		/// <summary>
		/// Keeps the native device next to its abstraction, so a device that was discovered but is
		/// not yet bonded can still be connected to or bonded by name.
		/// </summary>
		private class DiscoveredDevice
		{

			public BluetoothDevice AFBluetoothDevice { get; set; }

			public Android.Bluetooth.BluetoothDevice BluetoothDevice { get; set; }
		}

		/// <summary>
		/// Permissions are requested only when Bootloader.Context is an Activity. The accept loop
		/// starts here at once and does not depend on RegisterReceiver.
		/// </summary>
		public BluetoothDeviceService()
		{
			Logger = Bootloader.Logger;
			Messenger = Bootloader.Messenger;
			DiscoveredDevices = new ConcurrentDictionary<string, DiscoveredDevice>();

			if (Bootloader.Context is Activity)
			{
				PermissionUtils.RequestAllBluetoothPermissions(Bootloader.Context as Activity);
			}

			SupportsPairing = true;
			StartListening();
		}

		public bool IsDiscovering
		{
			get
			{
				// Without scan permission it asks for it and reports false instead of querying the
				// adapter.
				if (!PermissionUtils.HasBluetoothScanPermissions(Bootloader.Context as Activity))
				{
					PermissionUtils.RequestScanPermissions(Bootloader.Context as Activity);

					return false;
				}

				return GetBtAdapter().IsDiscovering;
			}
		}

		public bool SupportsPairing { get; }

		/// <summary>
		/// True from Android 12 (API S) on; DiscoverDevices uses it only to pick which missing
		/// permission its toast names.
		/// </summary>
		static bool NewBluetooth => Build.VERSION.SdkInt >= BuildVersionCodes.S;

		public void CancelDiscovery()
		{
			GetBtAdapter().CancelDiscovery();
		}

		/// <summary>
		/// Resolves the native device by name, looking among bonded devices first and then in the
		/// discovery cache; a device found in neither throws "Named device not found.". Adapter
		/// errors are logged and rethrown.
		/// </summary>
		public LANLADOR.AppKit.BTClassic.Abstracts.BluetoothClient CreateBluetoothClient(BluetoothDevice bluetoothDevice)
		{
			Android.Bluetooth.BluetoothDevice androidBluetoothDevice = null;

			try
			{
				BluetoothAdapter adapter = GetBtAdapter();
				if (adapter.IsDiscovering)
				{
					adapter.CancelDiscovery();
				}

				androidBluetoothDevice = adapter.BondedDevices.Where(bd => bd.Name == bluetoothDevice.Name).FirstOrDefault();
				if (androidBluetoothDevice == null && DiscoveredDevices.TryGetValue(bluetoothDevice.Name, out DiscoveredDevice discoveredDevice))
				{
					androidBluetoothDevice = discoveredDevice.BluetoothDevice;
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("Error trying to retrieve the BluetoothDevice", ex);
				throw ex;
			}

			if (androidBluetoothDevice != null)
			{
				return new LANLADOR.AppKit.BTClassic.Android.BluetoothClient(bluetoothDevice, androidBluetoothDevice);
			}

			throw new Exception("Named device not found.");
		}

		public void DeletePairedDevice(string deviceName)
		{
			try
			{
				if (!PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
				{
					PermissionUtils.RequestBluetoothPermissions(Bootloader.Context as Activity);
				}

				if (PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
				{
					BluetoothAdapter adapter = GetBtAdapter();

					// First tries the bonded name equal to deviceName, then bonded names containing
					// deviceName minus its last two characters, then deviceName containing each
					// bonded name minus its last two. A name shorter than two characters makes
					// Substring throw, and the outer catch only logs that.
					Android.Bluetooth.BluetoothDevice bluetoothDevice = adapter.BondedDevices.Where(d => d.Name == deviceName).FirstOrDefault() ??
						adapter.BondedDevices.Where(d => d.Name.Contains(deviceName.Substring(0, deviceName.Length - 2))).FirstOrDefault();
					// Example: for deviceName "ABC-12" with a bonded "ABC-99", the exact match and
					// the "ABC-" containment test both run against bonded names. If neither
					// matches, this step checks whether "ABC-12" contains "ABC-", the bonded name
					// minus its last two characters, and so picks "ABC-99".
					if (bluetoothDevice == null)
					{
						bluetoothDevice =
							adapter.BondedDevices.Where(d => deviceName.Contains(d.Name.Substring(0, d.Name.Length - 2))).FirstOrDefault();
					}

					if (bluetoothDevice != null)
					{
						// removeBond is reached through Java reflection on the native device; its
						// return value is not read, so the toast appears whenever Invoke returns
						// without throwing.
						Java.Lang.Reflect.Method method = bluetoothDevice.Class.GetMethod("removeBond", null);
						method.Invoke(bluetoothDevice, null);

						// Toast has to be shown from the UI thread, and this method can run on any
						// thread.
						MainThread.BeginInvokeOnMainThread(() =>
						{
							Toast.MakeText(Bootloader.Context, "Pairing deleted for " + deviceName, ToastLength.Short).Show();
						});
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("Error trying to DeletePairedDevice", ex);
			}
		}

		public void DisableBluetooth()
		{
			GetBtAdapter().Disable();
		}

		/// <summary>
		/// Restarts discovery from a clean cache; results arrive later through OnReceive as
		/// ActionFound intents, followed by ActionDiscoveryFinished.
		/// </summary>
		public void DiscoverDevices()
		{
			try
			{
				Activity activity = Bootloader.Context as Activity;
				if (!PermissionUtils.HasBluetoothScanPermissions(activity))
				{
					PermissionUtils.RequestScanPermissions(activity);
					// The second check covers a request that is granted at once; otherwise a toast
					// names the missing permission and no scan starts.
					if (!PermissionUtils.HasBluetoothScanPermissions(activity))
					{
						MainThread.BeginInvokeOnMainThread(() =>
						{
							if (NewBluetooth)
								Toast.MakeText(activity, "Bluetooth permissions needed", ToastLength.Short).Show();
							else
								Toast.MakeText(activity, "Location permissions needed", ToastLength.Short).Show();
						});
						return;
					}
				}

				BluetoothAdapter adapter = GetBtAdapter();
				if (adapter.IsDiscovering)
				{
					adapter.CancelDiscovery();
				}

				// Clearing before each scan keeps devices from an earlier scan out of
				// CreateBluetoothClient and StartPairingWithDevice lookups.
				DiscoveredDevices.Clear();

				// StartDiscovery returns false when the scan cannot start, for example while the
				// adapter is off, and then only a toast reports it.
				if (GetBtAdapter().StartDiscovery())
				{
					Logger.Debug($"Discovering other bluetooth devices...");
				}
				else
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						Toast.MakeText(Bootloader.Context, $"Discovery failed to start.", ToastLength.Short).Show();
					});
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("Error starting Bluetooth device discovery.", ex);
			}
		}

		/// <summary>
		/// Runs on the thread pool and returns null both when permission is still missing and when
		/// no bonded device has exactly this name, so it does not throw the NeedBluetoothPermission
		/// error of GetBluetoothDevices.
		/// </summary>
		public Task<BluetoothDevice> FindPairedDevice(string name)
		{
			return Task.Run(() =>
			{
				if (!PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
				{
					PermissionUtils.RequestBluetoothPermissions(Bootloader.Context as Activity);
				}

				if (PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
				{
					List<BluetoothDevice> bluetoothDevices = GetBluetoothDevices();
					return bluetoothDevices.Where(d => d.Name == name).FirstOrDefault();
				}

				return null; // If Permissions not allowed
			});
		}


		/// <summary>
		/// Copies each bonded device with its raw name. Unlike OnReceive, it substitutes no
		/// "unnamed-" name. It throws "NeedBluetoothPermission" if the permission request did not
		/// take effect.
		/// </summary>
		public List<BluetoothDevice> GetBluetoothDevices()
		{
			if (!PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
			{
				PermissionUtils.RequestBluetoothPermissions(Bootloader.Context as Activity);
			}

			if (PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
			{
				BluetoothAdapter adapter = GetBtAdapter();

				var bluetoothDevices = new List<BluetoothDevice>();
				foreach (Android.Bluetooth.BluetoothDevice bluetoothDevice in adapter.BondedDevices)
				{
					bluetoothDevices.Add(new LANLADOR.AppKit.BTClassic.Abstracts.BluetoothDevice()
					{
						Address = bluetoothDevice.Address,
						Name = bluetoothDevice.Name
					});
				}

				return bluetoothDevices;
			}

			throw new Exception("NeedBluetoothPermission");
		}
		

		public bool IsBluetoothEnabled()
		{
			return GetBtAdapter().IsEnabled;
		}

		/// <summary>
		/// Matches by exact name among bonded devices; a device that is still Bonding, or one that
		/// is absent, yields false.
		/// </summary>
		public bool IsDevicePaired(BluetoothDevice afDevice)
		{
			if (!PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
			{
				PermissionUtils.RequestBluetoothPermissions(Bootloader.Context as Activity);
			}

			if (PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
			{
				BluetoothAdapter adapter = GetBtAdapter();

				Android.Bluetooth.BluetoothDevice bondedDevice = adapter.BondedDevices.Where(d => d.Name == afDevice.Name).FirstOrDefault();
				if (bondedDevice == null)
				{
					Logger.Debug($"Device {afDevice} not found in BondedDevices list.");
				}
				else
				{
					Logger.Debug($"Device {afDevice} bond state: {bondedDevice.BondState}");
				}

				if (bondedDevice == null)
				{
					return false;
				}

				return bondedDevice.BondState == Bond.Bonded;
			}

			throw new Exception("NeedBluetoothPermission");
		}

		/// <summary>
		/// Opens the system dialog asking to make this device discoverable for
		/// DISCOVERABLE_DURATION seconds; the user's answer comes back to the activity under
		/// DISCOVERABLE_BT_REQUEST_CODE.
		/// </summary>
		public void MakeDeviceDiscoverable()
		{
			if (!PermissionUtils.HasBluetoothScanPermissions(Bootloader.Context))
			{
				PermissionUtils.RequestScanPermissions(Bootloader.Context as Activity);
			}

			if (PermissionUtils.HasBluetoothScanPermissions(Bootloader.Context))
			{
				Intent discoverableIntent = new Intent(BluetoothAdapter.ActionRequestDiscoverable);
				discoverableIntent.PutExtra(BluetoothAdapter.ExtraDiscoverableDuration, DISCOVERABLE_DURATION);
				(Bootloader.Context as Activity).StartActivityForResult(discoverableIntent, DISCOVERABLE_BT_REQUEST_CODE);
			}
		}

		public override void OnReceive(Context context, Intent intent)
		{
			Logger.Debug($">>>>>> Intent received: intent.Action={intent.Action}.");

			switch (intent.Action)
			{
				case AndroidBluetoothDevice.ActionFound:       // The device discovered a bluetooth device.
				case AndroidBluetoothDevice.ActionNameChanged: // A device has changed it's human readable name.
					AndroidBluetoothDevice androidBluetoothDevice = intent.GetParcelableExtra(AndroidBluetoothDevice.ExtraDevice) as AndroidBluetoothDevice;
					if (androidBluetoothDevice != null)
					{
						// Nameless devices get "unnamed-" plus their address, so two of them keep
						// separate cache entries and both reach DeviceDiscovered.
						string deviceName = string.IsNullOrEmpty(androidBluetoothDevice.Name) ? "unnamed-" + androidBluetoothDevice.Address : androidBluetoothDevice.Name;

						BluetoothDevice bluetoothDevice = new BluetoothDevice()
						{
							Address = androidBluetoothDevice.Address,
							Name = deviceName
						};

						// The indexer overwrites any entry under the same name. After a rename,
						// the entry under the old name stays as well.
						DiscoveredDevices[deviceName] = new DiscoveredDevice()
						{
							AFBluetoothDevice = bluetoothDevice,
							BluetoothDevice = androidBluetoothDevice
						};

						DeviceDiscovered?.Invoke(this, new (bluetoothDevice, false));
					}
					break;


				case BluetoothAdapter.ActionDiscoveryFinished:
					DeviceDiscovered?.Invoke(this, new (null, true));
					break;

				case BluetoothAdapter.ActionDiscoveryStarted:
					Logger.Debug($">>>>>> intent.Action={intent.Action}.");
					break;

				case BluetoothAdapter.ActionStateChanged:
					// Missing extras default to Off, so an intent without them is handled as
					// Bluetooth turning off.
					State adapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, (int)State.Off);
					State prevAdapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraPreviousState, (int)State.Off);
					Logger.Debug($"Bluetooth adapter state change: newAdapterState={adapterState}, prevAdapterState={prevAdapterState}");

					if (adapterState == State.Off)
					{
						// Clearing the flag lets the next GetBtAdapter call prompt again.
						_enableBluetoothPopupShown = false;
						BluetoothDisabled?.Invoke(this, null);
					}
					else if (adapterState == State.On)
					{
						BluetoothEnabled?.Invoke(this, null);
					}
					break;

				case AndroidBluetoothDevice.ActionAclConnected:
				case AndroidBluetoothDevice.ActionAclDisconnected:
				case AndroidBluetoothDevice.ActionAclDisconnectRequested:
					AndroidBluetoothDevice aclDevice = intent.GetParcelableExtra(AndroidBluetoothDevice.ExtraDevice) as AndroidBluetoothDevice;
					Logger?.Debug($"+++++ received Action={intent.Action} for device {aclDevice.Name}:{aclDevice.Address}");
					// Only a disconnection publishes a message; connections and disconnect
					// requests are just logged.
					switch (intent.Action)
					{
						case AndroidBluetoothDevice.ActionAclDisconnected:
							Messenger.Send(new BluetoothDeviceDisconnected()
							{
								Device = new LANLADOR.AppKit.BTClassic.Abstracts.BluetoothDevice
								{
									Name = aclDevice.Name,
									Address = aclDevice.Address
								}
							});
							break;
					}

					break;

				case AndroidBluetoothDevice.ActionBondStateChanged:
					AndroidBluetoothDevice bondedAndroidBluetoothDevice = intent.GetParcelableExtra(AndroidBluetoothDevice.ExtraDevice) as AndroidBluetoothDevice;
					// Missing bond extras default to None, which the map translates to BondNone.
					Bond newBondState = (Bond)intent.GetIntExtra(AndroidBluetoothDevice.ExtraBondState, (int)Bond.None);
					Bond prevBondState = (Bond)intent.GetIntExtra(AndroidBluetoothDevice.ExtraPreviousBondState, (int)Bond.None);
					Logger.Debug($"Bond state change for device {bondedAndroidBluetoothDevice.Name}:{bondedAndroidBluetoothDevice.Address}, newBondState={newBondState}, prevBondState={prevBondState}");
					string btDeviceName =
						string.IsNullOrEmpty(bondedAndroidBluetoothDevice.Name) ? "unnamed-" + bondedAndroidBluetoothDevice.Address : bondedAndroidBluetoothDevice.Name;
					BluetoothDevice bondedBluetoothDevice = new BluetoothDevice()
					{
						Address = bondedAndroidBluetoothDevice.Address,
						Name = btDeviceName
					};

					BluetoothBondState newBluetoothBondState = BondStateMap[newBondState];
					BluetoothBondState prevBluetoothBondState = BondStateMap[prevBondState];

					DeviceBondStateChanged?.Invoke(this, new Tuple<BluetoothDevice, BluetoothBondState, BluetoothBondState>(bondedBluetoothDevice, newBluetoothBondState, prevBluetoothBondState));
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// OnReceive receives nothing until this registers the receiver for these actions;
		/// UnregisterReceiver undoes it on the same Bootloader.Context.
		/// </summary>
		public void RegisterReceiver()
		{
			var filter = new IntentFilter();
			filter.AddAction(BluetoothAdapter.ActionDiscoveryStarted); // Discovery has started.

			filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished); // Discovery has completed.

			filter.AddAction(BluetoothAdapter.ActionStateChanged); // Bluetooth adapter state change (see ActionStateChanged intent for more information).

			filter.AddAction(AndroidBluetoothDevice.ActionFound); // A remote device has been discovered.

			filter.AddAction(AndroidBluetoothDevice.ActionAclConnected); // A low level (ACL) connection has been established with a remote device.

			filter.AddAction(AndroidBluetoothDevice.ActionAclDisconnected); // A low level (ACL) disconnection from a remote device.

			filter.AddAction(AndroidBluetoothDevice.ActionAclDisconnectRequested); // A low level (ACL) disconnect has been requested from a remote device, and will soon be executed.

			filter.AddAction(AndroidBluetoothDevice.ActionBondStateChanged); // Indicates the bond state of a remote device has changed.

			Bootloader.Context.RegisterReceiver(this, filter);
		}

		/// <summary>
		/// Polls for permission every 100 ms, then loops forever. Each pass opens a server socket,
		/// blocks in Accept until a client connects, closes the listener and publishes the
		/// connection, so one listener serves exactly one client. Any exception in a pass is
		/// discarded and the next pass opens a new listener.
		/// </summary>
		public void StartListening()
		{
			Task.Run(async () =>
			{
				while (!PermissionUtils.HasBluetoothPermissions(Bootloader.Context))
				{
					await Task.Delay(100);
				}

				while (true)
				{
					try
					{
						BluetoothSocket bluetoothSocket = null;
						BluetoothServerSocket serverSocket = GetBtAdapter().ListenUsingRfcommWithServiceRecord(serviceName, uuid);
						while (bluetoothSocket == null)
						{
							try
							{
								bluetoothSocket = serverSocket.Accept();
							}
							catch (Exception ex)
							{
								Logger.Exception("Error trying to get a BluetoothSocket", ex);
								break;
							}
						}

						// Closing the listener does not close the socket that Accept returned,
						// which stays open for the BluetoothStream.
						serverSocket.Close();
						serverSocket.Dispose();

						// The accepted socket is already connected, so BluetoothStream captures
						// its streams in its constructor and needs no Open.
						Messenger.Send(new BluetoothDeviceConnected()
						{
							Stream = new BluetoothStream(bluetoothSocket, bluetoothSocket.RemoteDevice.Name, true),
							Device = new LANLADOR.AppKit.BTClassic.Abstracts.BluetoothDevice()
							{
								Name = bluetoothSocket.RemoteDevice.Name,
								Address = bluetoothSocket.RemoteDevice.Address
							}
						});
					}
					catch
					{
						//ignore
					}
				}
			});
		}

		/// <summary>
		/// Prefers the native device cached by discovery and otherwise asks the adapter for the
		/// device at afDevice.Address. The return value only says whether bonding started; the
		/// outcome arrives later as DeviceBondStateChanged.
		/// </summary>
		public bool StartPairingWithDevice(BluetoothDevice afDevice)
		{
			Android.Bluetooth.BluetoothDevice androidBluetoothDevice;
			if (DiscoveredDevices.TryGetValue(afDevice.Name, out DiscoveredDevice discoveredDevice))
			{
				androidBluetoothDevice = discoveredDevice.BluetoothDevice;
			}
			else
			{
				androidBluetoothDevice = GetBtAdapter().GetRemoteDevice(afDevice.Address);
			}

			if (androidBluetoothDevice == null)
			{
				Logger.Error($"Error getting Android BluetoothDevice for {afDevice}");
				return false;
			}

			Logger.Debug($"Creating bond for {afDevice} ...");
			bool success = androidBluetoothDevice.CreateBond();
			if (!success)
			{
				Logger.Error($"Error starting bonding/pairing for device {afDevice}.");
			}

			Logger.Debug($"bonding started successfully: {success}");
			return success;
		}
		
		public void UnregisterReceiver()
		{
			Bootloader.Context.UnregisterReceiver(this);
		}

		/// <summary>
		/// Throws when the phone has no Bluetooth adapter. A disabled adapter is still returned
		/// after the one-time enable prompt is launched, and the prompt's answer is not awaited.
		/// </summary>
		private BluetoothAdapter GetBtAdapter()
		{
			BluetoothManager bluetoothManager = (BluetoothManager)Bootloader.Context.GetSystemService(Context.BluetoothService);
			if (bluetoothManager.Adapter == null)
			{
				throw new Exception("Device does not support Bluetooth.");
			}

			if (!bluetoothManager.Adapter.IsEnabled)
			{
				if (!_enableBluetoothPopupShown)
				{
					_enableBluetoothPopupShown = true;
					Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
					(Bootloader.Context as Activity).StartActivityForResult(enableBtIntent, ENABLE_BT_REQUEST_CODE);
				}
			}

			return bluetoothManager.Adapter;
		}
	}
}
