/*
 * Builds a license key string from up to six segments, one for each source named by the use flags,
 * in the fixed order machine, serial, board, CPU, drive, network. GetLicenseKey computes an
 * enabled segment from two bytes of a hash of the matching Load* value. When useStoredKey is set
 * and a stored key of at least 29 characters exists, it hands that key to BuildKey, which copies
 * four-character slices from it instead. A disabled segment is filled from a hash of the text
 * built so far, so it depends on every earlier segment and on their order.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using CipherFactory = EmbeddedResources.CipherFactory;
using System.ComponentModel;

namespace HardwareLicense
{
	internal partial class EmbeddedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Copies the slices for enabled flags from storedKey at offsets 0, 5, 10, 15, 20 and 25,
		/// four characters each. storedKey must reach the highest enabled slice, which is 29
		/// characters with useNetwork set, or Substring throws.
		/// </summary>
		internal static string BuildKey(string storedKey, bool useSerial, bool useBoard, bool useCpu, bool useDrive, bool useMachine, bool useNetwork)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				return ComputeFingerprint(useSerial, useBoard, useCpu, useDrive, useMachine, useNetwork, true);
			}
			string text = "";
			if (useMachine)
			{
				text = storedKey.Substring(0, 4) + CipherFactory.GetString(60);
			}
			else
			{
				// With machine off, the key starts from a fixed string, which then seeds the hash
				// for any following disabled segment.
				text = CipherFactory.GetString(1780);
			}
			if (useSerial)
			{
				text = text + storedKey.Substring(5, 4) + CipherFactory.GetString(60);
			}
			else
			{
				// Filler for a disabled segment comes from the hash of the key text so far.
				// BuildKey reads the same byte positions as GetLicenseKey (6 and 7 here), so both
				// produce the same filler for the same preceding text.
				byte[] array = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
				text += array[6].ToString(CipherFactory.GetString(1742));
				text = text + array[7].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
			}
			if (useBoard)
			{
				text = text + storedKey.Substring(10, 4) + CipherFactory.GetString(60);
			}
			else
			{
				byte[] array2 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
				text += array2[15].ToString(CipherFactory.GetString(1742));
				text = text + array2[7].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
			}
			if (useCpu)
			{
				text = text + storedKey.Substring(15, 4) + CipherFactory.GetString(60);
			}
			else
			{
				byte[] array3 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
				text += array3[2].ToString(CipherFactory.GetString(1742));
				text = text + array3[14].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
			}
			if (useDrive)
			{
				text = text + storedKey.Substring(20, 4) + CipherFactory.GetString(60);
			}
			else
			{
				byte[] array4 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
				text += array4[1].ToString(CipherFactory.GetString(1742));
				text = text + array4[9].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
			}
			if (useNetwork)
			{
				// The last segment, unlike the earlier ones, is not followed by GetString(60).
				text += storedKey.Substring(25, 4);
			}
			else
			{
				byte[] array5 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
				text += array5[6].ToString(CipherFactory.GetString(1742));
				text += array5[8].ToString(CipherFactory.GetString(1742));
			}
			return text;
		}
		internal static string GetLicenseKey(bool useSerial, bool useBoard, bool useCpu, bool useDrive, bool useMachine, bool useNetwork, bool useStoredKey)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				return ComputeFingerprint(useSerial, useBoard, useCpu, useDrive, useMachine, useNetwork, true);
			}
			// Reading storedLicenseKey and running every Load* call both happen while SyncRoot is
			// held.
			lock (SyncRoot)
			{
				// A null stored key, or one shorter than 29 characters, is ignored and the key is
				// computed instead; 29 is BuildKey's last slice offset of 25 plus its four
				// characters.
				if (useStoredKey && storedLicenseKey != null && storedLicenseKey.Length >= 29)
				{
					return BuildKey(storedLicenseKey, useSerial, useBoard, useCpu, useDrive, useMachine, useNetwork);
				}
				string text = "";
				if (useMachine)
				{
					// Each enabled segment hashes its Load* value and takes bytes 3 and 11, the
					// same positions for every source, so segments differ only by their input.
					byte[] array = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadMachineInfo()));
					text = array[3].ToString(CipherFactory.GetString(1742));
					text = text + array[11].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				else
				{
					text = CipherFactory.GetString(1780);
				}
				if (useSerial)
				{
					byte[] array2 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadSystemSerial()));
					text += array2[3].ToString(CipherFactory.GetString(1742));
					text = text + array2[11].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				else
				{
					// This filler hashes the text so far, which already holds the machine segment
					// or the fixed start string, so changing the machine flag changes it too.
					byte[] array3 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
					text += array3[6].ToString(CipherFactory.GetString(1742));
					text = text + array3[7].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				if (useBoard)
				{
					byte[] array4 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadBoardInfo()));
					text += array4[3].ToString(CipherFactory.GetString(1742));
					text = text + array4[11].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				else
				{
					byte[] array5 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
					text += array5[15].ToString(CipherFactory.GetString(1742));
					text = text + array5[7].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				if (useCpu)
				{
					byte[] array6 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadCpuInfo()));
					text += array6[3].ToString(CipherFactory.GetString(1742));
					text = text + array6[11].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				else
				{
					byte[] array7 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
					text += array7[2].ToString(CipherFactory.GetString(1742));
					text = text + array7[14].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				if (useDrive)
				{
					byte[] array8 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadDriveInfo()));
					text += array8[3].ToString(CipherFactory.GetString(1742));
					text = text + array8[11].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				else
				{
					byte[] array9 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
					text += array9[1].ToString(CipherFactory.GetString(1742));
					text = text + array9[9].ToString(CipherFactory.GetString(1742)) + CipherFactory.GetString(60);
				}
				if (useNetwork)
				{
					byte[] array10 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(LoadNetworkInfo()));
					text += array10[3].ToString(CipherFactory.GetString(1742));
					text += array10[11].ToString(CipherFactory.GetString(1742));
				}
				else
				{
					// The network filler, like BuildKey's, ends the key without a trailing
					// GetString(60).
					byte[] array11 = CipherFactory.ComputeHash(Encoding.Unicode.GetBytes(text));
					text += array11[6].ToString(CipherFactory.GetString(1742));
					text += array11[8].ToString(CipherFactory.GetString(1742));
				}
				return text;
			}
		}
	}
}
