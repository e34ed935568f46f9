/*
 * Creates TCP listeners on this machine's local addresses, trying the most likely reachable
 * address first, and tears them down again. GetLocalAddresses collects distinct unicast addresses
 * from interfaces that are up and ranks them with GetInterfaceMetric. MapPorts or
 * MapPortsForFamily then adds one ConnectionListener per address to the shared listeners list,
 * which IsAnyListenerActive, MappingCount and RemoveAllMappings read later. Thread-safe event
 * accessors and raiser methods report connections and found devices. The file also declares a
 * TcpListener subclass that exposes its Active flag, a CoreFoundation range struct, and P/Invoke
 * declarations for the macOS IOKit and CoreFoundation frameworks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace HardwareLicense
{
	internal partial class EmbeddedLicenseProvider : LicenseProvider
	{
		internal partial class PortMapper
		{
			/// <summary>
			/// The add and remove accessors store handlers in the clientDisconnected field, which
			/// is the field that OnMappingAdded raises.
			/// </summary>
			public event EventHandler<ClientConnection> MappingAdded
			{
				add
				{
					// Lock-free update: the combined delegate is only stored if the field still
					// holds the value it was built from; otherwise CompareExchange returns the
					// newer value and the loop retries, so a concurrent subscription is never
					// lost.
					EventHandler<ClientConnection> eventHandler = this.clientDisconnected;
					EventHandler<ClientConnection> previous;
					do
					{
						previous = eventHandler;
						eventHandler = Interlocked.CompareExchange<EventHandler<ClientConnection>>(ref this.clientDisconnected, (EventHandler<ClientConnection>)Delegate.Combine(previous, value), previous);
					}
					while (eventHandler != previous);
				}
				// Same compare-and-retry loop as add, using Delegate.Remove so concurrent removals
				// do not overwrite each other.
				remove
				{
					EventHandler<ClientConnection> eventHandler = this.clientDisconnected;
					EventHandler<ClientConnection> previous;
					do
					{
						previous = eventHandler;
						eventHandler = Interlocked.CompareExchange<EventHandler<ClientConnection>>(ref this.clientDisconnected, (EventHandler<ClientConnection>)Delegate.Remove(previous, value), previous);
					}
					while (eventHandler != previous);
				}
			}

			/// <summary>
			/// Stores handlers in deviceFound with the same compare-and-retry pattern as
			/// MappingAdded, so subscribing from several threads at once is race-free.
			/// </summary>
			public event EventHandler<DeviceEventArgs> DeviceFound
			{
				add
				{
					EventHandler<DeviceEventArgs> eventHandler = this.deviceFound;
					EventHandler<DeviceEventArgs> previous;
					do
					{
						previous = eventHandler;
						eventHandler = Interlocked.CompareExchange<EventHandler<DeviceEventArgs>>(ref this.deviceFound, (EventHandler<DeviceEventArgs>)Delegate.Combine(previous, value), previous);
					}
					while (eventHandler != previous);
				}
				remove
				{
					EventHandler<DeviceEventArgs> eventHandler = this.deviceFound;
					EventHandler<DeviceEventArgs> previous;
					do
					{
						previous = eventHandler;
						eventHandler = Interlocked.CompareExchange<EventHandler<DeviceEventArgs>>(ref this.deviceFound, (EventHandler<DeviceEventArgs>)Delegate.Remove(previous, value), previous);
					}
					while (eventHandler != previous);
				}
			}

			private int GetInterfaceMetric(System.Net.IPAddress address)
			{
				int score = 1000;
				if (System.Net.IPAddress.IsLoopback(address))
				{
					score = 300;
				}
				else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					score += 100;
					if (address.GetAddressBytes().Take(2).SequenceEqual(new byte[]
					{
						169,
						254
					}))
					{
						score = 0;
					}
				}
				// Only routable candidates go through the interface scan, so loopback and
				// link-local addresses never get the gateway bonus.
				if (score > 500)
				{
					foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in PortMapper.GetUpInterfaces())
					{
						System.Net.NetworkInformation.IPInterfaceProperties properties = networkInterface.GetIPProperties();
						// Only the first up interface that has any gateway is checked; both
						// branches stop the loop there, so gateways on later interfaces never
						// count.
						if (properties.GatewayAddresses.Any<System.Net.NetworkInformation.GatewayIPAddressInformation>())
						{
							if (!properties.UnicastAddresses.Any(unicast => unicast.Address.Equals(address)))
							{
								break;
							}
							score += 1000;
							break;
						}
					}
				}
				return score;
			}

			/// <summary>
			/// A NetworkInformationException from the enumeration is turned into an empty sequence,
			/// so GetInterfaceMetric then simply gives no gateway bonus.
			/// </summary>
			private static IEnumerable<System.Net.NetworkInformation.NetworkInterface> GetUpInterfaces()
			{
				System.Net.NetworkInformation.NetworkInterface[] nis;
				try
				{
					nis = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
				}
				catch (System.Net.NetworkInformation.NetworkInformationException)
				{
					return Enumerable.Empty<System.Net.NetworkInformation.NetworkInterface>();
				}
				return from ni in nis
				where ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
				select ni;
			}

			/// <summary>
			/// Returns each distinct unicast address of the up interfaces, highest
			/// GetInterfaceMetric first. LINQ ordering is stable, so equal scores keep their
			/// discovery order. The interface enumeration here is not wrapped, so a
			/// NetworkInformationException reaches the caller.
			/// </summary>
			public IEnumerable<System.Net.IPAddress> GetLocalAddresses()
			{
				List<System.Net.IPAddress> list = new List<System.Net.IPAddress>();
				foreach (System.Net.NetworkInformation.NetworkInterface ni in 
					from nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
					where nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
					select nic)
				{
					foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastIPAddressInformation in ni.GetIPProperties().UnicastAddresses)
					{
						if (!list.Contains(unicastIPAddressInformation.Address))
						{
							list.Add(unicastIPAddressInformation.Address);
						}
					}
				}
				// The metric is computed for each address, and each computation may rescan all
				// interfaces.
				return Enumerable.ToList<System.Net.IPAddress>(Enumerable.OrderByDescending<System.Net.IPAddress, int>(list, (System.Net.IPAddress address) => this.GetInterfaceMetric(address)));
			}

			/// <summary>
			/// Tries a listener on every local address, catching only SocketException. Success only
			/// requires that at least one listener is active afterwards, counting listeners left
			/// from earlier calls. With tolerateFailures false, any socket failure removes every
			/// listener, keeping open connections, and throws. Returns this for chaining.
			/// </summary>
			public PortMapper MapPorts(int port, bool tolerateFailures = true)
			{
				IEnumerable<System.Net.IPAddress> addresses = this.GetLocalAddresses();
				bool failed = false;
				foreach (System.Net.IPAddress address in addresses)
				{
					try
					{
						this.AddMapping(address, port);
					}
					catch (System.Net.Sockets.SocketException)
					{
						failed = true;
					}
				}
				// Both failure paths throw with the same resource message.
				if (!this.IsAnyListenerActive())
				{
					throw new InvalidOperationException(EmbeddedResources.CipherFactory.GetString(3132));
				}
				if (failed && !tolerateFailures)
				{
					this.RemoveAllMappings(false);
					throw new InvalidOperationException(EmbeddedResources.CipherFactory.GetString(3132));
				}
				return this;
			}

			/// <summary>
			/// No duplicate check: mapping the same address and port twice adds a second listener.
			/// </summary>
			public PortMapper AddMapping(System.Net.IPAddress address, int port)
			{
				ConnectionListener item = new ConnectionListener(this, address, port);
				this.listeners.Add(item);
				return this;
			}

			/// <summary>
			/// Unlike MapPorts, every exception type is caught. Only the text of the most recent
			/// failure survives in LastError, and no check is made that any listener started.
			/// </summary>
			public PortMapper MapPortsForFamily(int port, System.Net.Sockets.AddressFamily family)
			{
				foreach (System.Net.IPAddress address in from ip in this.GetLocalAddresses()
				where ip.AddressFamily == family
				select ip)
				{
					try
					{
						this.AddMapping(address, port);
					}
					catch (Exception ex)
					{
						this.LastError = ex.ToString();
					}
				}
				return this;
			}

			/// <summary>
			/// True as soon as one listener's TcpListener reports Active; false for an empty list.
			/// </summary>
			public bool IsAnyListenerActive()
			{
				return Enumerable.Any<ConnectionListener>(this.listeners, (ConnectionListener listener) => listener.GetTcpAcceptor().IsActive());
			}

			/// <summary>
			/// Shuts down every listener and empties the list. With closeConnections, each
			/// listener's connections are first copied to an array, so the loop does not enumerate
			/// the live collection while Close runs. It then raises each stop flag and blocks the
			/// caller, polling every 100 ms, until no acceptor is active. The wait has no timeout,
			/// so a listener that never stops keeps this call blocked.
			/// </summary>
			public void RemoveAllMappings(bool closeConnections)
			{
				if (closeConnections)
				{
					foreach (ConnectionListener listener in this.listeners)
					{
						foreach (ClientConnection connection in listener.GetConnections().ToArray<ClientConnection>())
						{
							connection.Close();
						}
					}
				}
				foreach (ConnectionListener listener in this.listeners)
				{
					listener.SetStopRequested(true);
				}
				while (Enumerable.Any<ConnectionListener>(this.listeners, (ConnectionListener listener) => listener.GetTcpAcceptor().IsActive()))
				{
					Thread.Sleep(100);
				}
				this.listeners.Clear();
			}

			/// <summary>
			/// Counts open client connections summed over all listeners, not the number of
			/// listeners.
			/// </summary>
			public int MappingCount()
			{
				return Enumerable.Sum<ConnectionListener>(this.listeners, (ConnectionListener listener) => listener.GetConnectionCount());
			}

			internal void OnDeviceFound(DeviceEventArgs e)
			{
				// Copying the delegate to a local first means a handler removed on another thread
				// between the null check and the call cannot cause a null invocation.
				EventHandler<DeviceEventArgs> eventHandler = this.deviceFound;
				if (eventHandler == null)
				{
					return;
				}
				eventHandler(this, e);
			}

			internal void OnClientConnected(ConnectionListener listener, ClientConnection connection)
			{
				EventHandler<ClientConnection> eventHandler = this.clientConnected;
				if (eventHandler == null)
				{
					return;
				}
				eventHandler(this, connection);
			}

			/// <summary>
			/// Raises the handlers subscribed through the MappingAdded event, which live in
			/// clientDisconnected.
			/// </summary>
			internal void OnMappingAdded(ConnectionListener listener, ClientConnection connection)
			{
				EventHandler<ClientConnection> eventHandler = this.clientDisconnected;
				if (eventHandler == null)
				{
					return;
				}
				eventHandler(this, connection);
			}
		}

		/// <summary>
		/// TcpListener keeps Active protected; this subclass exposes it so PortMapper can wait for
		/// and test listener shutdown.
		/// </summary>
		internal class ActiveListener : TcpListener
		{
			public ActiveListener(System.Net.IPEndPoint endPoint) : base(endPoint)
			{
			}

			public ActiveListener(System.Net.IPAddress address, int port) : base(address, port)
			{
			}

			public bool IsActive()
			{
				return this.Active;
			}
		}

		/// <summary>
		/// Mirrors CoreFoundation's CFRange, whose fields are pointer-sized signed integers; IntPtr
		/// keeps the layout correct on 32- and 64-bit processes when passed by value to
		/// CFStringGetCharacters.
		/// </summary>
		internal struct CfRange
		{
			public int Location
			{
				get
				{
					// ToInt32 throws OverflowException on a 64-bit process if the stored value
					// does not fit in an int.
					return this.location.ToInt32();
				}
			}

			public int GetLength()
			{
				return this.length.ToInt32();
			}

			/// <summary>
			/// In a 32-bit process, new IntPtr(long) throws OverflowException for values outside
			/// the int range.
			/// </summary>
			public CfRange(long location, long length)
			{
				this.location = new IntPtr(location);
				this.length = new IntPtr(length);
			}

			private readonly IntPtr location;

			private readonly IntPtr length;
		}

		/// <summary>
		/// P/Invoke entry points into the macOS IOKit and CoreFoundation frameworks, loaded by
		/// absolute framework path, so these calls only resolve on macOS.
		/// </summary>
		internal class NativeMethods
		{
			private const string CoreFoundationPath = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

			private const string IoKitPath = "/System/Library/Frameworks/IOKit.framework/IOKit";

			private static bool initialized = false;

			private static string emptyValue = "";

			private static object syncRoot = new object();

			/// <summary>
			/// IOKit's documented behaviour is that this call consumes one reference to the
			/// matching dictionary and returns an object the caller releases with IOObjectRelease.
			/// </summary>
			[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingService")]
			private static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);

			[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
			private static extern IntPtr IOServiceMatching([MarshalAs(UnmanagedType.LPStr)] [In] string name);

			/// <summary>
			/// Under CoreFoundation's Create rule, the returned property is owned by the caller.
			/// </summary>
			[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperty")]
			private static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);

			[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
			private static extern int IOObjectRelease(uint obj);

			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CharSet = CharSet.Unicode, EntryPoint = "CFStringCreateWithCharacters")]
			private static extern IntPtr CFStringCreateWithCharacters(IntPtr allocator, [MarshalAs(UnmanagedType.LPWStr)] [In] string chars, int numChars);

			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharacters", CharSet = CharSet.Unicode)]
			private static extern IntPtr CFStringGetCharacters(IntPtr theString, CfRange range, IntPtr buffer);

			/// <summary>
			/// CoreFoundation may return a null pointer here when no direct character buffer is
			/// available; CFStringGetCharacters with a CfRange is the way to copy the text out
			/// instead.
			/// </summary>
			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharactersPtr", CharSet = CharSet.Unicode)]
			private static extern IntPtr CFStringGetCharactersPtr(IntPtr theString);

			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFGetTypeID")]
			public static extern uint CFGetTypeID(IntPtr cf);

			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetTypeID")]
			public static extern uint CFStringGetTypeID();

			[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetLength", CharSet = CharSet.Unicode)]
			private static extern int CFStringGetLength(IntPtr theString);

			/// <summary>
			/// Passes value.Length UTF-16 code units with the default allocator; a null value
			/// throws before the native call. The caller owns the returned CFString under the
			/// Create rule.
			/// </summary>
			public static IntPtr CreateCFString(string value)
			{
				return EmbeddedLicenseProvider.NativeMethods.CFStringCreateWithCharacters(IntPtr.Zero, value, value.Length);
			}
		}

		internal partial class MessageTokens
		{
			/// <summary>
			/// These forty static strings have no initializer in this declaration, so each reads as
			/// null until code assigns it.
			/// </summary>
			internal static string StringResource01;

			internal static string StringResource02;

			internal static string StringResource03;

			internal static string StringResource04;

			internal static string StringResource05;

			internal static string StringResource06;

			internal static string StringResource07;

			internal static string StringResource08;

			internal static string StringResource09;

			internal static string StringResource10;

			internal static string StringResource11;

			internal static string StringResource12;

			internal static string StringResource13;

			internal static string StringResource14;

			internal static string StringResource15;

			internal static string StringResource16;

			internal static string StringResource17;

			internal static string StringResource18;

			internal static string StringResource19;

			internal static string StringResource20;

			internal static string StringResource21;

			internal static string StringResource22;

			internal static string StringResource23;

			internal static string StringResource24;

			internal static string StringResource25;

			internal static string StringResource26;

			internal static string StringResource27;

			internal static string StringResource28;

			internal static string StringResource29;

			internal static string StringResource30;

			internal static string StringResource31;

			internal static string StringResource32;

			internal static string StringResource33;

			internal static string StringResource34;

			internal static string StringResource35;

			internal static string StringResource36;

			internal static string StringResource37;

			internal static string StringResource38;

			internal static string StringResource39;

			internal static string StringResource40;
		}
	}
}
